using System.Windows;
using galvadex.Client.COMAddin.OL.ViewModels;

namespace galvadex.Client.COMAddin.OL.Dialogs.WPF
{
    /// <summary>
    /// The preferences dialog over a <see cref="ViewModels.Preferences"/>. ShowDialog returns true
    /// when the user accepts; the caller then commits the preferences.
    /// </summary>
    public partial class PreferencesForm : Window
    {
        public PreferencesForm()
        {
            this.InitializeComponent();
        }

        public Preferences Preferences
        {
            get { return DataContext as Preferences; }
            set { DataContext = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
