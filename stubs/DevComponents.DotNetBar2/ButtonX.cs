// Stand-in for DevComponents DotNetBar's ButtonX (DevComponents.DotNetBar2, not served): a
// WinForms button that carries a list of sub items and shows them as a drop-down menu when it is
// expanded. Only the members the add-in's toolbar control (ucExpButtonsBar) uses. The stand-in
// draws with WinForms' own Button: the colour table, colour scheme and style are kept but do not
// change how it looks, and no drop-down arrow is drawn.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eButtonColor
    {
        OrangeWithBackground
    }

    public enum eDotNetBarStyle
    {
        Office2007
    }

    /// <summary>The two background colours of a bar.</summary>
    public class ColorScheme
    {
        public Color BarBackground { get; set; }

        public Color BarBackground2 { get; set; }
    }

    public class ButtonX : Button
    {
        private readonly SubItemsCollection subItems = new SubItemsCollection();
        private readonly ColorScheme colorScheme = new ColorScheme();
        private ToolTip toolTip;
        private string tooltipText;
        private ContextMenuStrip popup;
        private bool expanded;

        /// <summary>Raised when the drop-down opens, before its items are shown.</summary>
        public event EventHandler PopupOpen;

        public SubItemsCollection SubItems => subItems;

        /// <summary>When set, a click opens or closes the drop-down.</summary>
        public bool AutoExpandOnClick { get; set; }

        /// <summary>Kept only: the stand-in draws no drop-down arrow either way.</summary>
        public bool ShowSubItems { get; set; } = true;

        public bool SplitButton { get; set; }

        /// <summary>When false, the button draws no focus rectangle.</summary>
        public bool FocusCuesEnabled { get; set; } = true;

        public eButtonColor ColorTable { get; set; }

        public ColorScheme ColorScheme => colorScheme;

        public eDotNetBarStyle Style { get; set; }

        public string Tooltip
        {
            get => tooltipText;
            set
            {
                tooltipText = value;
                if (toolTip == null)
                {
                    toolTip = new ToolTip();
                }
                toolTip.SetToolTip(this, value);
            }
        }

        /// <summary>
        /// True while the drop-down with the sub items is shown. Setting it true raises PopupOpen
        /// and shows the visible sub items below the button; setting it false closes them.
        /// </summary>
        public bool Expanded
        {
            get => expanded;
            set
            {
                if (value == expanded)
                {
                    return;
                }
                expanded = value;
                if (value)
                {
                    PopupOpen?.Invoke(this, EventArgs.Empty);
                    ShowPopup();
                }
                else if (popup != null)
                {
                    popup.Close();
                }
            }
        }

        protected override bool ShowFocusCues => FocusCuesEnabled && base.ShowFocusCues;

        protected override void OnClick(EventArgs e)
        {
            if (AutoExpandOnClick && subItems.Count > 0)
            {
                Expanded = !Expanded;
            }
            base.OnClick(e);
        }

        private void ShowPopup()
        {
            if (popup != null)
            {
                popup.Dispose();
            }
            popup = new ContextMenuStrip();
            MenuBuilder.AddItems(popup.Items, subItems);
            popup.Closed += (s, e) => expanded = false;
            if (IsHandleCreated && Visible)
            {
                popup.Show(this, new Point(0, Height));
            }
            else
            {
                expanded = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                popup?.Dispose();
                toolTip?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
