/*
 * Holds the state of a send dialog that checks recipients: an icon, the recipient rows, visibility
 * flags and commands. Consolidate folds valid rows into a single group row once the list grows
 * past six. That group's ExpandCommand puts its members back and turns consolidation off, after
 * which Consolidate does nothing. The Consolidated property tracks the current group row, which
 * also sits in Recipients.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class BasicMessageSendViewModel : ViewModelBase {
        public ImageSource Icon {
            // With no icon set, the getter returns a shared 1x1 Bgra32 bitmap built once on first
            // access, so it never returns null.
            get => Get((ImageSource) null, "Icon") ?? blankIcon.Value;
            set => Set(value, () => Icon);
        }

        public ObservableCollection<BasicMessageRecipientViewModel> Recipients {
            get => Get((ObservableCollection<BasicMessageRecipientViewModel>) null, "Recipients");
            set => Set(value, "Recipients");
        }

        public Visibility InProgressVisibility {
            get => Get(Visibility.Visible, "InProgressVisibility");
            set => Set(value, "InProgressVisibility");
        }

        public Visibility CancelVisibility {
            get => Get(Visibility.Visible, "CancelVisibility");
            set => Set(value, "CancelVisibility");
        }

        public bool IsChecking {
            get => Get(true, "IsChecking");
            set => Set(value, "IsChecking");
        }

        public Visibility FailedVisibility {
            get => Get(Visibility.Collapsed, "FailedVisibility");
            set => Set(value, "FailedVisibility");
        }

        public Visibility SendAnywaysVisibility {
            get => Get(Visibility.Visible, "SendAnywaysVisibility");
            set => Set(value, "SendAnywaysVisibility");
        }

        public Visibility PassedVisibility {
            get => Get(Visibility.Collapsed, "PassedVisibility");
            set => Set(value, "PassedVisibility");
        }

        public ICommand CloseCommand { get; set; }

        public ICommand ConfirmSendSecureCommand { get; set; }

        public ICommand SendAnywaysCommand { get; set; }

        public BasicMessageSendViewModel() {
            this.Recipients = new ObservableCollection<BasicMessageRecipientViewModel>();
        }

        public bool IsConsolidating {
            get => Get(true, "IsConsolidating");
            set => Set(value, "IsConsolidating");
        }

        BasicMessageRecipientViewModel Consolidated { get; set; }

        public void Consolidate() {
            if (!IsConsolidating) return;
            // The count includes both the group row itself and its members. For example, 5 rows
            // where one is a group of 3 give 5 + 3 = 8, which passes the check.
            if (Recipients.Count + (Consolidated?.Children?.Count ?? 0) > 6) {
                var consolidatables = new List<BasicMessageRecipientViewModel>();
                foreach (var recipient in this.Recipients) {
                    if (recipient.IsValid == true && recipient != Consolidated) consolidatables.Add(recipient);
                }

                // An existing group absorbs even a single new valid row. Without a group, at least
                // two valid rows are needed to make one.
                if ((Consolidated != null && consolidatables.Count > 0) || consolidatables.Count > 1) {
                    foreach (var consolidatable in consolidatables) {
                        Recipients.Remove(consolidatable);
                    }

                    // The old group is passed into the new one, and the recipient constructor
                    // unpacks its children, so the group stays one level deep.
                    if (Consolidated != null) {
                        consolidatables.Add(Consolidated);
                        Recipients.Remove(Consolidated);
                    }

                    Consolidated = new BasicMessageRecipientViewModel(consolidatables);
                    // The command reads the Consolidated property when it runs. Setting
                    // IsConsolidating to false makes later Consolidate calls return at once, so
                    // the expansion is not redone.
                    Consolidated.ExpandCommand = new SimpleCommand(() => {
                        foreach (var child in Consolidated.Children) {
                            Recipients.Add(child);
                        }

                        IsConsolidating = false;
                        Recipients.Remove(Consolidated);
                        Consolidated = null;
                    });
                    Recipients.Add(Consolidated);
                }
            }
        }

        #region blankIcon

        static Lazy<ImageSource> blankIcon = new Lazy<ImageSource>(() =>
            BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4));

        #endregion blankIcon
    }
} 
