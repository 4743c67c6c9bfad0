/*
 * Represents one row in a recipient check list, either a single address or a group built from
 * other rows. Setting IsValid or IsFailed also updates SortPriority and clears IsChecking, so a
 * row's check state and its ordering change together. The group constructor flattens its inputs
 * one level and derives its flags and name from the result.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class BasicMessageRecipientViewModel : ViewModelBase {
        public bool IsChecking {
            get { return Get(true, "IsChecking"); }
            set { Set(value, "IsChecking"); }
        }

        public bool? IsValid {
            get { return Get((bool?) null, "IsValid"); }
            set {
                // A value of true gives 1 and false gives -1. Null leaves SortPriority unchanged,
                // yet IsChecking is still cleared.
                if (value == true) SortPriority = 1;
                if (value == false) SortPriority = -1;
                IsChecking = false;
                Set(value, "IsValid");
            }
        }

        public ObservableCollection<BasicMessageRecipientViewModel> Children {
            get { return Get((ObservableCollection<BasicMessageRecipientViewModel>) null, "Children"); }
            set { Set(value, "Children"); }
        }

        public bool IsFailed {
            get { return Get(false, "IsFailed"); }
            set {
                // SortPriority becomes -1 on any assignment, including false.
                SortPriority = -1;
                IsChecking = false;
                Set(value, "IsFailed");
            }
        }

        public bool IsSameDomain {
            get { return Get(false, "IsSameDomain"); }
            set { Set(value, "IsSameDomain"); }
        }

        public string DisplayName {
            get { return Get("", "DisplayName"); }
            set { Set(value, "DisplayName"); }
        }

        public string Address {
            get { return Get("", "Address"); }
            set { Set(value, "Address"); }
        }

        public int SortPriority {
            get { return Get(0, "SortPriority"); }
            set { Set(value, "SortPriority"); }
        }

        public Visibility ExpandVisibility {
            get { return Get(Visibility.Collapsed, "ExpandVisibility"); }
            set { Set(value, "ExpandVisibility"); }
        }

        public ICommand ExpandCommand { get; set; }

        public BasicMessageRecipientViewModel() {
            this.Children = new ObservableCollection<BasicMessageRecipientViewModel>();
        }

        /// <summary>
        /// A row with children contributes those children instead of itself, so passing in a group
        /// yields its members. Only one level is unpacked: grandchildren are added as they are.
        /// </summary>
        public BasicMessageRecipientViewModel(System.Collections.Generic.IEnumerable<BasicMessageRecipientViewModel> children) {
            this.Children = new ObservableCollection<BasicMessageRecipientViewModel>();
            foreach (var child in children) {
                if (!child.Children.Any()) {
                    this.Children.Add(child);
                }
                else {
                    foreach (var c in child.Children) {
                        this.Children.Add(c);
                    }
                }
            }

            // IsValid is set after IsFailed, so its 1 or -1 replaces the -1 that IsFailed set.
            // With no children, All returns true, so IsValid ends true and SortPriority ends 1.
            this.IsFailed = this.Children.Any(c => c.IsFailed);
            this.IsValid = this.Children.All(c => c.IsValid == true);
            // Names are sorted before joining, so children Bob and Ann give "Ann; Bob".
            this.DisplayName = string.Join("; ", this.Children.Select(c => c.DisplayName).OrderBy(s => s));
            this.ExpandVisibility = Visibility.Visible;
        }
    }
} 
