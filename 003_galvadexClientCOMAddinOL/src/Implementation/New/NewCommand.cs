/*
 * Builds and shows the drop-down menu of new secure actions, with one item per action whose enable
 * state comes from the default account's service settings. OnExecuteAsync first closes any open
 * drop-down, then creates each item view model, giving disabled actions a shared no-op command.
 * When more than one account binding exists, each binding adds per-account sub-items, and any
 * missing service settings are fetched first. The window is then created and filled inside the
 * add-in's runner, where ValidateVisibilityForMenuItem decides which optional items appear, and a
 * self-removing Closed handler clears NewSecureDropDown so the next run starts fresh.
 */
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.Windows;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Audit;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL.Implementation.New
{
    /// <summary>
    /// Async command that rebuilds the whole menu on every execution; the only state kept between
    /// runs is the open window and its Closed handler.
    /// </summary>
    public class NewCommand : AsyncCommand
    {
        /// <summary>
        /// Kept in a field so the Closed lambda can unsubscribe itself; it is reset to null when
        /// the window closes.
        /// </summary>
        private EventHandler _closeEventHandler;

        /// <summary>
        /// The currently open menu window, or null when none is open; it is set inside the runner
        /// delegate and cleared by the Closed handler.
        /// </summary>
        public NewMenuWindow NewSecureDropDown { get; private set; }
        /// <summary>
        /// Builds every item view model before touching the window, then creates, fills and shows
        /// the window in one runner call. Closing the previous window first means repeated clicks
        /// replace the menu instead of stacking windows, and that close runs the Closed handler
        /// registered on the earlier execution.
        /// </summary>
        public override async Task OnExecuteAsync(object arg)
        {
            // Close current dropdown if it is open
            NewSecureDropDown?.Close();

            // Read once so every top-level item and its enable check use the same binding. It may
            // be null, in which case every ?. chain yields null and every feature check below is
            // false.
            var defaultBinding = DefaultBinding;
            {
                // A null binding, an absent group or an unparsable type makes TryParse fail and
                // leaves userGroup at the enum's default value; no error is raised.
                Enum.TryParse<UserGroupEnum>(defaultBinding?.UserSettings?.UserGroup.Type ?? "", out UserGroupEnum userGroup);

                // Command used by disabled menu items
                var noOpCommand = new ActionCommand(() => { });

                // Data-bind new menu items
                //
                // Secure Email button
                var newSecureItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.SECURE_EMAIL],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(90, 217, 88)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "secure-email"),
                    Command = new NewSecureCommand(defaultBinding),
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Secure_Message.headerText],
                    TooltipBody = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Secure_Message.desc],
                    IsEnabled = true
                };

                // Share Secure Files button
                var maxSizeInBytes = defaultBinding?.ServiceSettings?.MaxMessageFileSizeBytes;
                // Falls back to Configuration.MaxUpload5GB when the setting is absent, then
                // formats the byte count in the unit that suits it. The result fills the
                // {sizeWithUnits} placeholder in both the share-file and share-folder tooltip
                // headers.
                var sizeWithUnits = ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(maxSizeInBytes.HasValue ? maxSizeInBytes.GetValueOrDefault() : Configuration.MaxUpload5GB);
                // Always enabled with a real command, even without a default binding, because no
                // settings check gates it.
                var shareFileItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.SHARE_SECURE_FILE],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(38, 169, 224)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "lock-note"),
                    Command = new ShareSecureFileCommand(defaultBinding),
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Share_Secure_Files.headerText].Replace("{sizeWithUnits}", sizeWithUnits),
                    TooltipBody = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Share_Secure_Files.desc],
                    IsEnabled = true
                };

                // Share Folder button
                var isAttachFolderEnabled = defaultBinding?.ServiceSettings?.SecureLargeFiles.Enabled == true && defaultBinding?.ServiceSettings?.EnableAttachFolder.Enabled == true;
                // Needs both the large-file sharing flag and the attach-folder flag; if either is
                // false or missing, the item is disabled and bound to the no-op command.
                var folderItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.SHARE_FOLDER],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(246, 200, 33)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "ribbon-share-folder"),
                    Command = isAttachFolderEnabled ? new ShareFolderCommand(defaultBinding) : (ICommand)noOpCommand,
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Share_Folders.headerText].Replace("{sizeWithUnits}", sizeWithUnits),
                    TooltipBody = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Share_Folders.desc],
                    IsEnabled = isAttachFolderEnabled
                };


                // Document For Approval button 
                var isESignatureEnabled = defaultBinding?.ServiceSettings?.ESignatureCompose.Enabled == true;
                // Enabled only by the eSignature compose flag; the user group only selects which
                // header and description texts the tooltip shows.
                var docForApprovalItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.DOCUMENT_FOR_APPROVAL],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(246, 147, 33)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "ribbon-b"),
                    Command = isESignatureEnabled ? new SendDocumentForApprovalCommand(defaultBinding) : (ICommand)noOpCommand,
                    TooltipHeader = userGroup == UserGroupEnum.Professional ? SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Document_For_Approval.headerText_pro] : SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Document_For_Approval.headerText_guest],
                    TooltipBody = userGroup == UserGroupEnum.Professional ? SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Document_For_Approval.desc_pro] : SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Document_For_Approval.desc_guest],
                    IsEnabled = isESignatureEnabled
                };


                // Audit Document button 

                var isAuditDocumentEnabled = defaultBinding?.ServiceSettings?.EnableHashValidation.Enabled == true;
                // Gated by the hash-validation setting. Unlike the other actions, its command
                // takes no binding.
                var auditDocItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.AUDIT_DOCUMENT],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "checkmark-circled"),
                    Command = isAuditDocumentEnabled ? new AuditDocumentCommand() : (ICommand)noOpCommand,
                    IsEnabled = isAuditDocumentEnabled,
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Audit_Document.headerText],
                    TooltipBody = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Audit_Document.desc]
                };

                // Bulk Send Button

                var isBulkSendCampaignEnabled = defaultBinding?.ServiceSettings?.Campaigns.Enabled == true;
                // Opens the campaign web path through SingleModeWebAppCommand when campaigns are
                // enabled. No Binding is set on this top-level command, unlike the per-account
                // sub-item built below.
                var bulkSendItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.Message.BULK_CAMPAIGN],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(38, 74, 203)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "campaign"),
                    IsEnabled = isBulkSendCampaignEnabled,
                    Command = isBulkSendCampaignEnabled ? new SingleModeWebAppCommand()
                    {
                        Path = "c/_/",
                        Title = SecMsgResources.Instance[SecMsgResourceKey.Message.BULK_CAMPAIGN]
                    } : (ICommand)noOpCommand,
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Bulk_Campaign.headerText],
                    TooltipBody = userGroup == UserGroupEnum.Professional ? SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Bulk_Campaign.desc_pro] : SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Bulk_Campaign.desc_guest]
                };

                // Install Apps button
                var isPythonAppsEnabled = defaultBinding != null;
                // The only gate is that a default binding exists, so this item is enabled whenever
                // there is any default account.
                var installAppsItem = new NewMenuItemViewModel
                {
                    Text = SecMsgResources.Instance[SecMsgResourceKey.View.UNIVERSAL_ACCESS],
                    ItemVisibility = Visibility.Visible,
                    Colour = new SolidColorBrush(Color.FromRgb(234, 60, 225)),
                    Icon = ResourceHelper.Load<ImageSource>("/Toolbar.Ui;component/Resources/Icons.xaml", "install-apps"),
                    Command = isPythonAppsEnabled ? new SingleModeWebAppCommand()
                    {
                        Path = "a/a/v/help/",
                        Title = SecMsgResources.Instance[SecMsgResourceKey.View.UNIVERSAL_ACCESS]
                    } : (ICommand)noOpCommand,
                    TooltipHeader = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Install_Apps.headerText],
                    TooltipBody = SecMsgResources.Instance[SecMsgResourceKey.WhatsNew.NewButtonTips.Install_Apps.desc],
                    IsEnabled = isPythonAppsEnabled
                };

                // Create additional items to the above new menu items for each made server connection 
                //
                if (SecureAccountBinding.Available.Count() > 1)
                {
                    // Runs only with two or more bindings. Settings are fetched on demand for
                    // bindings that lack them; if they are still null afterwards, the ?. checks
                    // below add only the share-file sub-item. Example: with three bindings, only
                    // one of them FreeConsumer, and campaigns on for all, share-file gets three
                    // sub-items while secure email and bulk send get one each.
                    foreach (var binding in SecureAccountBinding.Available)
                    {
                        // Request user's service settings for the portal
                        if (binding.ServiceSettings == null)
                            await PortalInformationRetriever.RetrieveRegistrationViewModel(binding, false);

                        // Get icon for portal's branding
                        var icon = binding.Branding[PortalBrandingSize.Icon64].Image.ToImageSource();

                        // Determine the user's user group
                        Enum.TryParse<UserGroupEnum>(binding.UserSettings?.UserGroup.Type ?? "", out UserGroupEnum binding_userGroup);

                        // Secure Email button
                        if (binding.ServiceSettings?.ProductType == ProductTypeEnum.FreeConsumer)
                            newSecureItem.SubItems.Add(CreateSubItem(binding, icon, new NewSecureCommand(binding)));

                        // Share Secure Files button
                        shareFileItem.SubItems.Add(CreateSubItem(binding, icon, new ShareSecureFileCommand(binding)));

                        // Share Folder button
                        if ((binding.ServiceSettings?.SecureLargeFiles.Enabled ?? false) &&
                            (binding.ServiceSettings?.EnableAttachFolder.Enabled ?? false))
                        {
                            folderItem.SubItems.Add(CreateSubItem(binding, icon, new ShareFolderCommand(binding)));
                        }

                        // Document For Approval button
                        if (binding.ServiceSettings?.ESignatureCompose.Enabled ?? false)
                        {
                            docForApprovalItem.SubItems.Add(CreateSubItem(binding, icon, new SendDocumentForApprovalCommand(binding)));
                        }

                        // Bulk Send button
                        if (binding.ServiceSettings?.Campaigns.Enabled ?? false)
                        {
                            // A campaign sub-item is added only for FreeConsumer bindings. Unlike
                            // the top-level bulk-send command, this one is given the binding it
                            // belongs to.
                            if (binding.ServiceSettings?.ProductType == ProductTypeEnum.FreeConsumer)
                            {
                                bulkSendItem.SubItems.Add(CreateSubItem(binding, icon, new SingleModeWebAppCommand()
                                {
                                    Path = "c/_/",
                                    Title = SecMsgResources.Instance[SecMsgResourceKey.Message.BULK_CAMPAIGN],
                                    Binding = binding
                                }));
                            }
                        }
                    }
                }

                // Filled inside the runner delegate below, and the order of the Items.Add calls is
                // the order of the menu.
                var newMenuViewModel = new NewMenuViewModel();
                // Window creation, handler wiring and Show all happen in this single delegate,
                // which is run by the add-in's Outlook task runner.
                await Runner.Run(() =>
                {
                    NewSecureDropDown = new NewMenuWindow();
                    // The handler is stored in _closeEventHandler while it is attached. On close
                    // it removes itself and clears both fields, so no reference to the closed
                    // window is kept.
                    NewSecureDropDown.Closed += _closeEventHandler = (sender, args) =>
                    {
                        NewSecureDropDown.Closed -= _closeEventHandler;
                        _closeEventHandler = null;
                        NewSecureDropDown = null;
                    };

                    newMenuViewModel.Items.Add(newSecureItem);
                    newMenuViewModel.Items.Add(shareFileItem);

                    // The folder, approval, audit and bulk-send items go through the visibility
                    // filter and may be dropped. Secure email and share file before them, and
                    // install apps after them, are always added.
                    ValidateEmpSfsUserMenuItem(new List<NewMenuItemViewModel>() { folderItem, docForApprovalItem, auditDocItem, bulkSendItem }, defaultBinding?.ServiceSettings?.IsEmpSfsUser == true, newMenuViewModel);
                    
                    newMenuViewModel.Items.Add(installAppsItem);

                    NewSecureDropDown.DataContext = newMenuViewModel;
                    NewSecureDropDown.Show();
                });
            }
        }

        /// <summary>
        /// Shared runner taken from the current add-in instance; it is read on every access, not
        /// cached.
        /// </summary>
        public OutlookTaskRunner Runner => AddinModule.CurrentInstance.Runner;

        /// <summary>
        /// Read afresh on each access; OnExecuteAsync copies it once into a local at the start.
        /// </summary>
        public SecureAccountBinding DefaultBinding => SecureAccountBinding.Default;

        /// <summary>
        /// Sub-items get only a caption, an icon and a command; colour, tooltip and enable state
        /// are left unset. The entries for different accounts are told apart by their
        /// CaptionWithUser text.
        /// </summary>
        private NewMenuItemViewModel CreateSubItem(SecureAccountBinding binding, ImageSource icon, ICommand cmd)
        {
            return new NewMenuItemViewModel
            {
                Text = binding.CaptionWithUser,
                Icon = icon,
                Command = cmd
            };
        }

        /// <summary>
        /// Applies the visibility filter with the product type fixed to Professional. Because
        /// Professional is in the hide list, disabled items are dropped unless the registry setting
        /// turns hiding off.
        /// </summary>
        public void ValidateEmpSfsUserMenuItem(List<NewMenuItemViewModel> menuItems, bool isEmpSfsUser, NewMenuViewModel menuViewModel)
        {
            ValidateVisibilityForMenuItem(menuItems, ProductTypeEnum.Professional, menuViewModel);
        }

        /// <summary>
        /// Adds the given items to the view model in list order, skipping some when hiding is on,
        /// and the registry value counts as on when it is null. With hiding on, a null productType
        /// drops every item, while a listed product type or the Academic group drops only disabled
        /// items, and an unlisted type with any other group keeps them all. With hiding off, every
        /// item is added, and disabled ones keep their no-op command. Example: with hiding unset,
        /// Professional, and a disabled folder item, the folder item is skipped and the enabled
        /// items are added.
        /// </summary>
        public void ValidateVisibilityForMenuItem(List<NewMenuItemViewModel> menuItems, ProductTypeEnum? productType, NewMenuViewModel menuViewModel, UserGroupEnum? userGroup = null)
        {
            var productTypeListForHideMenuItems = new List<ProductTypeEnum>() 
            { 
                ProductTypeEnum.FreeConsumer, 
                ProductTypeEnum.Professional,
                ProductTypeEnum.BusinessPremium 
            };

            foreach (var menuItem in menuItems)
            {
                if (RegistryUtils.HideDisabledFunctionalityInNewSecureDropdown ?? true)
                {
                    if (productType is null)
                        continue;
                    // userGroup defaults to null, so the Academic test matters only when a caller
                    // passes a group.
                    if (productTypeListForHideMenuItems.Contains(productType.Value) || userGroup == UserGroupEnum.Academic)
                    {
                        if (!menuItem.IsEnabled)
                            continue;
                    }
                }

                menuViewModel.Items.Add(menuItem);
            }
        }
    }
}
