using System.Drawing;
using System.Windows.Forms;

namespace galvadex.Client.COMAddin.OL.Notifications
{
    /// <summary>
    /// A small notice window in the corner of the screen: a title and a text, closed by a click.
    /// </summary>
    public class AlertCustom : Form
    {
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label text = new Label { Dock = DockStyle.Fill };

        public AlertCustom()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 120);
            Padding = new Padding(8);
            Controls.Add(text);
            Controls.Add(title);
            text.Click += (s, e) => Hide();
        }

        /// <summary>Sets the texts and places the window at the bottom right of the working area.</summary>
        public void Configure(string titleText, string description, Rectangle workingArea)
        {
            title.Text = titleText;
            text.Text = description;
            Location = new Point(workingArea.Right - Width, workingArea.Bottom - Height);
        }

        /// <summary>Shows the window, taking the focus only when activate is set.</summary>
        public void Show(bool activate)
        {
            showWithoutActivation = !activate;
            base.Show();
        }

        protected override bool ShowWithoutActivation => showWithoutActivation;

        private bool showWithoutActivation;
    }
}
