/*
 * Holds the audit screen's state: a user name, a hash code, a list of item view models and four
 * Visibility properties that pick which panel shows. Only the form panel starts Visible. The
 * constructor creates an empty Items list and wires two commands that switch panels.
 * AuditFileCommand and AuditHashCodeCommand are never set here, so they stay null until outside
 * code assigns them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using torvelia.Client.ToolbarUi.Extensions;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecMsg.ClientLib.Utilities;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class AuditDocumentViewModel : ViewModelBase {
        public string UserName {
            get => Get("User", "UserName");
            set => Set(value, "UserName");
        }

        public string HashCode {
            // HashCode falls back to null here, unlike the empty string used by
            // AuditDocumentItemViewModel.
            get => Get((string) null, "HashCode");
            set => Set(value, "HashCode");
        }

        public ObservableCollection<AuditDocumentItemViewModel> Items {
            get => Get((ObservableCollection<AuditDocumentItemViewModel>) null, "Items");
            set => Set(value, "Items");
        }

        public Visibility FormVisibility {
            get => Get(Visibility.Visible, "FormVisibility");
            set => Set(value, "FormVisibility");
        }

        public Visibility AdvancedFormVisibility {
            get => Get(Visibility.Collapsed, "AdvancedFormVisibility");
            set => Set(value, "AdvancedFormVisibility");
        }

        public Visibility ProgressVisibility {
            get => Get(Visibility.Collapsed, "ProgressVisibility");
            set => Set(value, "ProgressVisibility");
        }

        public Visibility ReportVisibility {
            get => Get(Visibility.Collapsed, "ReportVisibility");
            set => Set(value, "ReportVisibility");
        }

        public ICommand AuditFileCommand { get; set; }
        public ICommand AuditHashCodeCommand { get; set; }

        public ICommand BackToFileAuditCommand { get; set; }
        public ICommand ShowAdvancedModeCommand { get; set; }

        public AuditDocumentViewModel() {
            this.Items = new ObservableCollection<AuditDocumentItemViewModel>();
            // Returns to the plain form. The other three panels are collapsed first and the form
            // is shown last, so no two panels are Visible at any step.
            this.BackToFileAuditCommand = new galvadex.client.OL.OutlookToolbar.Wpf.SimpleCommand(() => {
                this.AdvancedFormVisibility = Visibility.Collapsed;
                this.ProgressVisibility = Visibility.Collapsed;
                this.ReportVisibility = Visibility.Collapsed;
                this.FormVisibility = Visibility.Visible;
            });

            // Follows the same order for the advanced form, which ends as the only Visible panel.
            this.ShowAdvancedModeCommand = new galvadex.client.OL.OutlookToolbar.Wpf.SimpleCommand(() => {
                this.ProgressVisibility = Visibility.Collapsed;
                this.ReportVisibility = Visibility.Collapsed;
                this.FormVisibility = Visibility.Collapsed;
                this.AdvancedFormVisibility = Visibility.Visible;
            });
        }
    }
} 
