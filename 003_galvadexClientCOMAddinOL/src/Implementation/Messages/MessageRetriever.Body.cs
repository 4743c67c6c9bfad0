/*
 * Applies a retrieved secure message to an Outlook mail item. UpdateBody stamps identifying
 * X-headers and picks either the service's body or a status notice built by
 * HandleGetMessageResponseErrors. It then decorates HTML bodies with meta tags and default style,
 * writes the body through COlUIHandler and records the retrieval status on the view model.
 * RetrieveAll re-runs retrieval for every loaded view model that matches a portal user and id. The
 * SyncSent header links runs: "Processed" stops body writes and saving, and "PreProcess" is moved
 * to "Processed" at the end of UpdateBody.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Reading;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.Client.COMAddin.OL.Properties;
using NLog;
using Exception = System.Exception;
using MessageBox = System.Windows.Forms.MessageBox;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecMsg.Common.ErrorCodes;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using ServiceStack;
using torvelia.Client.ToolbarUi;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public partial class MessageRetriever
    {
        /// <summary>
        /// Static, so one logger serves every MessageRetriever instance and the static methods.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();


        private Random random = new Random();
        private SignatureUpdater sigUpdater = new SignatureUpdater();

        /// <summary>
        /// Steps run in a fixed order: logging checks, access check, content-change opt-out, E2M
        /// save, header stamping, body selection, HTML decoration, save lock, body write, then
        /// status flags.
        /// </summary>
        private static void UpdateBody(_MailItem mailItem, torvelia.Client.ToolbarUi.SecureMessageViewModel message, CE2mItem e2mItem, GetMessageResponse msgResponse)
        {
            // These checks only log; none of them returns, so the steps below still run with the
            // same values.
            if (message == null) logger.Error("Message view model is null.");
            else if (message.PenInfo == null) logger.Error("Message VM missing PenInfo.");
            else if (mailItem == null) logger.Error("Missing mailItem.");
            else if (message.Details == null) logger.Error("Message details are missing.");

            if (msgResponse == null) logger.Error("msgResponse is null");
            else if (msgResponse.BodyFormat == null) logger.Error("BodyFormat is null.");

            if (e2mItem == null) logger.Info("E2MItem is null.");

            // Without access nothing is changed, not even IsRetrieved or RetrievalStatus.
            if (!message.HasAccess)
                return;

            // Read before any header is written below, so the PreProcess-to-Processed step at the
            // end only affects later runs.
            bool shouldSaveMailItem = (message.GetXHeader(mailItem, "X-Secure-Message-SyncSent") == "Processed");
            string allowContentChanges = message.GetXHeader(mailItem, "X-Secure-Message-Allow-Content-Changes");
            // Only the exact string "False" stops here; a missing header lets the update go on.
            // IsRetrieved is still set, so the message counts as retrieved although its body is
            // left as is.
            if (allowContentChanges == "False")
            {
                logger.Debug("Message header X-Secure-Message-Allow-Content-Changes is False, not updating body.");
                message.IsRetrieved = true;
                return;
            }

            if (e2mItem != null)
            {
                message.SaveInfoToE2m(e2mItem);
            }

            MailItem mi = (MailItem)mailItem;
            // Headers are stamped only when the id is absent, so the portal user and id from the
            // first stamping are kept on later retrievals.
            if (string.IsNullOrEmpty(message.GetXHeader(mi, "x-secure-message-id")))
            {
                logger.Info("MailItem does not have X-Secure-Message_id so setting it now to {0}", message.MessageGuid);
                message.SetXHeader(mi, "X-Secure-Message-Id", message.MessageGuid.ToString());
                message.SetXHeader(mi, "X-Secure-Message-PortalUser", message.PenInfo.AccountEmailAddress);
                message.SetXHeader(mi, "X-Secure-Message-PortalId", message.PenInfo.PenGuid);
            }

            // Keeps the first retrieval time; later runs leave it alone. The "o" format is the
            // round-trip ISO 8601 form.
            if (string.IsNullOrEmpty(message.GetXHeader(mi, "X-Secure-Message-RetrievedDate")))
            {
                message.SetXHeader(mi, "X-Secure-Message-RetrievedDate", DateTime.Now.ToString("o"));
            }

            // The signature comes from the E2M item when there is one, otherwise from the view
            // model, and is taken before the body is chosen.
            string sig = e2mItem != null ? e2mItem.GenerateSignature() : message.GenerateSignature();

            string body = "";
            // A missing ResponseStatus counts as success. On any other error code the body is
            // replaced by a notice, or null when the response has no Status, which leaves the item
            // as a pellemex.
            if (msgResponse.ResponseStatus == null || msgResponse.ResponseStatus.GetErrorCode() == SecMsgErrorCode.Success)
                body = msgResponse.Body;
            else
                body = HandleGetMessageResponseErrors(mailItem, message, msgResponse);

            // A null body here means HandleGetMessageResponseErrors found no Status, which leads
            // to the pellemex status below.
            if (body != null)
            {
                // A null BodyFormat compares as not Html, so the body is treated as plain text.
                if (msgResponse.BodyFormat?.EnumEquals(MessageBodyFormatEnum.Html) == true)
                {
                    // Wraps a fragment so that a head exists for the meta tags, e.g. "<p>Hi</p>"
                    // becomes "<html><head></head><body><p>Hi</p></body></html>".
                    if (body.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) < 0)
                        body = $"<html><head></head><body>{body}</body></html>";

                        // Runs for every HTML body, wrapped or not, and replaces each "</head>"
                        // with three meta tags plus "</head>". A body containing "<html" but no
                        // "</head>" gets no tags. Guid.Parse throws FormatException if PenGuid is
                        // not a GUID.
                        body = body.Replace("</head>",
$@"<meta name=""x-secure-message-id"" content=""{message.MessageGuid:D}""  />
<meta name=""x-secure-portal-id"" content=""{Guid.Parse(message.PenInfo.PenGuid):D}"" />
<meta name=""x-secure-message-owner"" content=""{message.PenInfo.AccountEmailAddress}"" />
</head>");
                    body = AddStyle(body);
                }
            }

            if (body != null)
            {
                // For items not yet synced, the save header is set to "False" and the item saved
                // once; a failed Save is only logged and the body update still goes ahead.
                string allowSaveXHeader = mailItem.GetXHeader("X-Secure-Message-Allow-Content-Save");
                if (!shouldSaveMailItem && allowSaveXHeader != "False")
                {
                    message.SetXHeader(mailItem, "X-Secure-Message-Allow-Content-Save", "False");
                    try
                    {
                        mailItem.Save();
                    }
                    catch (Exception e)
                    {
                        logger.Warn(e, "Couldn't save mailitem.");
                    }
                }
                // Items already marked Processed keep their current body; only the status fields
                // below change.
                if (!shouldSaveMailItem)
                {
                    COlUIHandler.UpdateMailItemBody(mailItem, e2mItem, body, msgResponse.BodyFormat?.EnumEquals(MessageBodyFormatEnum.Html) == true ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain, sig);
                }

                message.RetrievalStatus = Ee2mRetrievalStatus.rsRetrieved.ToString();
                message.IsRetrieved = true;
            }
            else
                message.RetrievalStatus = Ee2mRetrievalStatus.rsPelleMex.ToString();

            // Runs whether or not a body was produced.
            if (message.GetXHeader(mailItem, "X-Secure-Message-SyncSent") == "PreProcess")
            {
                message.SetXHeader(mailItem, "X-Secure-Message-SyncSent", "Processed");
                message.SetXHeader(mailItem, "X-Secure-Message-Allow-Content-Save", "True");
            }
        }

        /// <summary>
        /// When the body has no "&lt;/style&gt;" anywhere, every "&lt;/head&gt;" is replaced by the
        /// DefaultSecureMessageStyle resource text, which takes the place of the tag itself; bodies
        /// with their own style are returned untouched.
        /// </summary>
        private static string AddStyle(string body)
        {
            if (!body.Contains("</style>"))
            {
                return body.Replace("</head>", Resources.DefaultSecureMessageStyle);
            }
            return body;
        }

        /// <summary>
        /// Returns null when the response has no Status and throws ArgumentException when Status
        /// does not parse. Otherwise the switch runs through Runner.RunAndWait with the mail item
        /// and builds a notice via StandardInfoTemplate.Apply from an icon name, a brush and
        /// resource text. The notice reaches the caller through the captured body variable.
        /// </summary>
        private static string HandleGetMessageResponseErrors(_MailItem mailItem, torvelia.Client.ToolbarUi.SecureMessageViewModel message, GetMessageResponse msgResponse)
        {
            if (msgResponse.Status == null)
                return null;

            MessageStatusEnum status;
            if (!msgResponse.Status.EnumTryParse(out status))
                throw new ArgumentException($"Status is \"{msgResponse.Status}\", not a number.");

            var body = "";
            AddinModule.CurrentInstance.Runner.RunAndWait((_MailItem mi) =>
            {
                switch (status)
                {
                    // Sets IsExpired, renders the template, then formats the rendered text with
                    // the local expiry date; without ExpiryDate the text stays as rendered.
                    case MessageStatusEnum.Expired:
                        message.IsExpired = true;
                        using (new CComContainer())
                            AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                                body = StandardInfoTemplate.Apply(mi, message, "expired",
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x4c, 0x05, 0xe8)),
                                    SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Expired.MessageExpiredContent])
                            );
                        if (msgResponse.ExpiryDate != null) body = string.Format(body, msgResponse.ExpiryDate.Value.ToLocalTime());
                        break;
                    // Here the recall reason is formatted into the resource text before rendering,
                    // unlike the expiry case.
                    case MessageStatusEnum.Recalled:
                        message.IsRecalled = true;
                        using (new CComContainer())
                            AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                                body = StandardInfoTemplate.Apply(mi, message, "recall",
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0x26, 0x26)),
                                    string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Recalled.MessageRecalledContent], msgResponse.RecallReason))
                            );
                        break;

                    // No flag is set on the view model for shredded messages.
                    case MessageStatusEnum.Shredded:
                        using (new CComContainer())
                            AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                                body = StandardInfoTemplate.Apply(mi, message, "trash-bin",
                                 new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x55, 0x55, 0x55)),
                                     SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_SHREDDED])
                            );
                        break;

                    // Any other status throws SecureMessagingServicesException unless the error
                    // code is 79 and some share carries exactly that unshare reason. A missing
                    // ResponseStatus or ErrorCode counts as "0" and so throws, and a non-numeric
                    // code makes int.Parse throw FormatException.
                    default:                        
                        if (int.Parse(msgResponse.ResponseStatus?.ErrorCode ?? "0") != 79) //79 is when user deleted
                            throw new SecureMessagingServicesException(msgResponse.ResponseStatus, msgResponse);
                       
                        else
                         if ((msgResponse.Shares.Any(s => s.UnshareReason == "User deleted message")))
                        {
                            using (new CComContainer())
                                AddinModule.CurrentInstance.Runner.RunAndWait(() =>

                                    body = StandardInfoTemplate.Apply(mi, message, "trash-bin",
                                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0x26, 0x26)), msgResponse?.ResponseStatus?.Message ?? "Deleted..")
                                       );
                        }

                        else
                        {

                            throw new SecureMessagingServicesException(msgResponse.ResponseStatus, msgResponse);

                        }
                        break;
                }
            }, mailItem);

            // Still "" if no case assigned it.
            return body;
        }

        /// <summary>
        /// Reading opens Details, closes ESO and Tracking, and opens each list section only when it
        /// has items. Editing forces Tracking, Details and Attachments open and Folders closed. If
        /// both flags are set, the editing values win for the shared sections because they are
        /// applied second.
        /// </summary>
        private void SetModuleVisibility(torvelia.Client.ToolbarUi.SecureMessageViewModel model)
        {
            if (model.IsReading)
            {
                model.IsDetailsExpanded = true;
                model.IsESOExpanded = false;
                model.IsTrackingExpanded = false;
                model.IsAttachmentsExpanded = model.Attachments.Any();
                model.IsEsignatureDocsExpanded = model.ESignatureDocuments.Any();
                model.IsFoldersExpanded = model.Folders.Any();
            }
            if (model.IsEditing)
            {
                model.IsTrackingExpanded = true;
                model.IsDetailsExpanded = true;
                model.IsAttachmentsExpanded = true;
                model.IsFoldersExpanded = false;
            }
        }

        /// <summary>
        /// Messages are retrieved one at a time, each awaited before the next. A message qualifies
        /// only when it is in the inbox, connected to a view, and its binding's portal GUID in "D"
        /// form and its portal user equal the arguments exactly. A null Binding never matches.
        /// </summary>
        public static async Task RetrieveAll(string portalUser, string portalId)
        {
            var retriever = new MessageRetriever();
            foreach (var msg in torvelia.Client.ToolbarUi.SecureMessageViewModel.All)
            {
                if (msg.IsInbox && msg.IsConnectedToView && msg.Binding?.PortalGuid.ToString("D") == portalId && msg.Binding?.PortalUser == portalUser)
                {
                    // Clears any earlier error before the new attempt.
                    msg.ErrorMessage = null;
                    msg.State = PelleMexState.Processing;
                    var errHandler = new WpfPelleMexControlErrorHandler();
                    try
                    {
                        await retriever.RetrieveMessage(msg, null, default(System.Threading.CancellationToken), false, true, null);
                    }
                    catch (BindingException bex)
                    {
                        // Only BindingException is handled here; any other exception leaves the
                        // loop and skips the remaining messages.
                        errHandler.HandleError(bex.ErrorCode, new WpfPelleMexControlErrorHandler.ErrorData()
                        {
                            Message = msg,
                            Error = bex
                        });
                    }
                }
            }
        }
    }
}
