/*
 * Code-behind for the challenge-response authentication window; it only loads its XAML and adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for ChallengeResponseAuthForm.xaml
    /// </summary>
    public partial class ChallengeResponseAuthForm : Window
    {
        public ChallengeResponseAuthForm()
        {
            InitializeComponent();
        }
    }
}
