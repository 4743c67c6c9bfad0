/*
 * Opens an Outlook compose window for a compose action and records how long that took. DoAction
 * checks that a parent mail item exists for any action other than NewSecure, and picks an account
 * binding for NewSecure. It then lets DoOutlookAction create and display the item, switches the
 * sender to the binding's portal user and logs the elapsed time as a performance event. Errors are
 * logged and not rethrown.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public static class Composing
    {
        /// <summary>
        /// This logger should ONLY be used by this class and not any subclasses (because when using the name of
        /// the actual object's type it would log as that instead of as Composing)
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static and shared by all calls; the Restart at the start of each DoAction discards any
        /// previous measurement.
        /// </summary>
        private static readonly Stopwatch NewSecureMessageStopwatch = new Stopwatch();

        public static void DoAction(ComposeAction action, string description = null, 
            _MailItem mailItem = null, SecureMessageViewModel parentMessage = null)
        {
            try
            {
                using (var container = new CComContainer())
                {
                    NewSecureMessageStopwatch.Restart();
                    // Reply, reply all and forward need the original item; returning here skips
                    // the performance log.
                    if (action != ComposeAction.NewSecure && mailItem == null)
                    {
                        logger.Warn(string.Format("Attempt to do action {0} without a parent MailItem.", action));
                        NewSecureMessageStopwatch.Stop();
                        return;
                    }

                    SecureAccountBinding binding = null;
                    // The binding comes from the key in description, then from the first default
                    // binding. When neither exists, a mail item is still created, and its sender
                    // is not changed.
                    if (action == ComposeAction.NewSecure)
                    {
                        if (description != null)
                        {
                            binding = SecureAccountBinding.FromKey(description);
                        }
                        if (binding == null)
                        {
                            binding = SecureAccountBinding.All.FirstOrDefault(b => b.IsDefault);
                        }
                        if (binding == null)
                        {
                            logger.Info("New secure action but no default account/any account. Proceeding to create new email.");
                        }
                    }

                    // The new item is held in the COM container for the rest of the using block.
                    _MailItem newSecure = container.Add(DoOutlookAction(action, mailItem));

                    // The sender is changed after the window is displayed, and only for NewSecure,
                    // because binding stays null for every other action.
                    if (binding != null)
                    {
                        newSecure.ChangeSender(binding.PortalUser);
                    }
                    // The measured time covers item creation, display and the sender change.
                    NewSecureMessageStopwatch.Stop();

                    var performanceDataObject = new Utilities.FeaturesPerformanceDataObjects.FeatureNewSecureWindowLoadPerformanceDataObject()
                    {
                        TimeTakenMs = NewSecureMessageStopwatch.Elapsed.TotalMilliseconds,
                        ExtensionData = new Utilities.FeaturesPerformanceDataObjects.NewSecureWindowLoadExtensionDataObject()
                        {
                            MessageAction = action.ToString()
                        }
                    };
                    PerformanceLogger.Instance.LogPerformanceEventDetails(performanceDataObject);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error processing DoAction");
            }
        }

        private static _MailItem DoOutlookAction(ComposeAction action, _MailItem mailItem)
        {
            _MailItem outlookAction = null;
            // Only NewSecure, ReplySecure, ReplyAllSecure and ForwardSecure create an item; any
            // other action, such as New, returns null without displaying anything.
            switch (action)
            {
                case ComposeAction.NewSecure:
                    outlookAction = (_MailItem)AddinModule.CurrentInstance.outlookApp.CreateItem(OlItemType.olMailItem);
                    logger.Info("New secure MailItem created.");
                    break;

                case ComposeAction.ReplySecure:
                    outlookAction = mailItem.Reply();
                    logger.Info("Reply to secure MailItem created Subject " + mailItem.Subject + ".");
                    break;

                case ComposeAction.ReplyAllSecure:
                    outlookAction = (_MailItem)mailItem.ReplyAll();
                    logger.Info("ReplyAll to secure MailItem created Subject " + mailItem.Subject + ".");
                    break;

                case ComposeAction.ForwardSecure:
                    outlookAction = (_MailItem)mailItem.Forward();
                    logger.Info("Forward secure MailItem created Subject " + mailItem.Subject + ".");
                    break;
            }

            // Displaying here means the window is already open when DoAction changes the sender.
            if (outlookAction != null)
                outlookAction.Display();
            return outlookAction;
        }
    }
}
