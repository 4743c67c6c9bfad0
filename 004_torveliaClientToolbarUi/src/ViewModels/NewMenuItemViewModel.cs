/*
 * Describes one entry in a menu: its icon, text, colour, tooltip, command, enabled state,
 * visibility and nested entries. HasSubItems is kept in step with SubItems in two ways. The
 * SubItems setter sets it from the new collection's contents. A CollectionChanged handler attached
 * in the constructor updates it when entries are added to or removed from the initial collection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class NewMenuItemViewModel : ViewModelBase
    {
        public ImageSource Icon
        {
            get { return Get<ImageSource>(default(ImageSource), "Icon"); }
            set { Set(value, "Icon"); }
        }

        /// <summary>
        /// Visible unless set otherwise, so new entries appear by default.
        /// </summary>
        public Visibility ItemVisibility
        {
            get { return Get<Visibility>(Visibility.Visible, "ItemVisibility"); }
            set { Set(value, "ItemVisibility"); }
        }

        public SolidColorBrush Colour
        {
            get { return Get<SolidColorBrush>(null, "Colour"); }
            set { Set(value, "Colour"); }
        }

        public string Text
        {
            get { return Get<string>("", "Text"); }
            set { Set(value, "Text"); }
        }

        public ICommand Command
        {
            get { return Get<ICommand>(null, "Command"); }
            set { Set(value, "Command"); }
        }

        public ObservableCollection<NewMenuItemViewModel> SubItems
        {
            get
            {
                return Get<ObservableCollection<NewMenuItemViewModel>>(null, "SubItems");
            }
            // The value must not be null, since Any is called on it. HasSubItems reflects the new
            // collection only at the moment of assignment.
            set
            {
                Set(value, "SubItems");
                HasSubItems = value.Any();
            }
        }

        public bool HasSubItems
        {
            get { return Get<bool>(false, "HasSubItems"); }
            set { Set(value, "HasSubItems"); }
        }

        public string TooltipHeader
        {
            get { return Get<string>("", "TooltipHeader"); }
            set { Set(value, "TooltipHeader"); }
        }

        public string TooltipBody
        {
            get { return Get<string>("", "TooltipBody"); }
            set { Set(value, "TooltipBody"); }
        }

        public bool IsEnabled
        {
            // Defaults to true, so an entry is enabled until a caller disables it.
            get { return Get<bool>(true, "IsEnabled"); }
            set { Set(value, "IsEnabled"); }
        }

        public NewMenuItemViewModel()
        {
            SubItems = new ObservableCollection<NewMenuItemViewModel>();
            // The handler is attached only to the collection created here. It reads the current
            // SubItems property rather than the sender, so after a later replacement it reports
            // the newer collection's contents whenever the original one changes.
            SubItems.CollectionChanged += (sender, args) =>
            {
                HasSubItems = SubItems.Any();
            };
        }
    }
}
