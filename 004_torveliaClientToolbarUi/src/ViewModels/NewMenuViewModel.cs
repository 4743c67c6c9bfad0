/*
 * Holds the state of a menu: visibility flags for three groups of entries and the list of entry
 * view models. Defaults make the secure and invite groups visible and the accounts group
 * collapsed. The constructor gives Items an empty collection so callers can add entries without
 * creating one.
 */
using System.Collections.ObjectModel;
using System.Windows;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class NewMenuViewModel : ViewModelBase
    {
        public Visibility NewSecureVisibility
        {
            get { return Get<Visibility>(Visibility.Visible, "NewSecureVisibility"); }
            set { Set(value, "NewSecureVisibility"); }
        }

        /// <summary>
        /// Collapsed by default, unlike the other two flags, so this group stays hidden until a
        /// caller shows it.
        /// </summary>
        public Visibility NewSecureAccountsVisibility
        {
            get { return Get<Visibility>(Visibility.Collapsed, "NewSecureAccountsVisibility"); }
            set { Set(value, "NewSecureAccountsVisibility"); }
        }

        public Visibility InviteVisibility
        {
            get { return Get<Visibility>(Visibility.Visible, "InviteVisibility"); }
            set { Set(value, "InviteVisibility"); }
        }

        public ObservableCollection<NewMenuItemViewModel> Items
        {
            get { return Get<ObservableCollection<NewMenuItemViewModel>>(null, "Items"); }
            // Replacing the collection goes through Set; changes inside the collection are
            // reported by the ObservableCollection itself.
            set { Set(value, "Items"); }
        }

        public NewMenuViewModel()
        {
            Items = new ObservableCollection<NewMenuItemViewModel>();
        }
    }
}
