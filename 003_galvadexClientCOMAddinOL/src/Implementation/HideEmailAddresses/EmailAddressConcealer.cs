/*
 * Writes a copy of a secure message, already sent through the service, into the account's Sent
 * Items folder through Redemption. The copy holds the notification body and one text placeholder
 * per attachment. SendItem only awaits SendItemEx, which does its work on AddinModule's Runner
 * inside a CComContainer that collects the COM objects it takes. The new item gets the
 * notification HTML or an empty plain body, x-headers naming the portal, message and user, the
 * subject, the current time, every To, Cc and Bcc recipient, the placeholders and the categories.
 * It is then saved and its item ID returned; any failure is logged and yields null.
 */
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using OlAttachmentType = Microsoft.Office.Interop.Outlook.OlAttachmentType;

namespace galvadex.Client.COMAddin.OL.Implementation.HideEmailAddresses
{
    public class EmailAddressConcealer
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly NotificationMessageUtils _notificationMessageUtils;
        private XHeaderManager _xHeaderManager = new XHeaderManager();

        public EmailAddressConcealer(NotificationMessageUtils notificationMessageUtils)

        {
            _notificationMessageUtils = notificationMessageUtils;
        }
        public  async Task<string> SendItem(_MailItem mailItem, SecureMessageViewModel message,SendMessageResponse sendResponse)
        {
          return await 
                    SendItemEx(mailItem, message, sendResponse);
            
        }

        /// <summary>
        /// Returns null when the Sent folder cannot be found, the folder path does not resolve, the
        /// item cannot be created, or anything throws.
        /// </summary>
        public async Task<string> SendItemEx(_MailItem mailItem, SecureMessageViewModel message, SendMessageResponse sendResponse)
        {
            string itemID = null;
            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.PenInfo.Binding);
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    using (CComContainer cc = new CComContainer())
                    {
                        RDOSession rdoSession = null;
                        Microsoft.Office.Interop.Outlook.NameSpace mapiNamespace = cc.Add(mailItem.Session,"SendItemEx");
                        RDOFolder2 rdoSentFolder = null;

                        rdoSession = RedemptionLoader.NewRdoSession();
                        // Assigning MAPIOBJECT makes the Redemption session share Outlook's own
                        // MAPI session, so both see the same stores.
                        rdoSession.MAPIOBJECT = mapiNamespace.MAPIOBJECT;

                        // The Sent folder is looked up for the session that belongs to the
                        // message's account binding.
                        rdoSentFolder = session.GetFolder(rdoSession, rdoDefaultFolders.olFolderSentMail);

                        if (rdoSentFolder == null)
                        {
                            _logger.Error($"Cannot find Sent folder for {session.Email}.");
                            return;
                        }

                        // The Outlook-side lookup must succeed; if it returns null, the copy stops
                        // before any item is created.
                        var folder = mapiNamespace.GetFolderFromPath(rdoSentFolder.FolderPath);
                        if (folder == null)
                        {
                            _logger.Error("NameSpace.GetFolderFromPath(sentFolder) returned null.");
                            return;
                        }
                        cc.Add(rdoSentFolder,"SendItemEx");
                        var rdomail         = cc.Add(rdoSentFolder.Items.Add("IPM.Note"),"SendItemEx");
                        if (rdomail != null)
                        {
                            // With no notification body, the item gets an empty body in plain-text
                            // format.
                            if (!string.IsNullOrEmpty(sendResponse.NotificationBodyHtml))
                                rdomail.HTMLBody = _notificationMessageUtils.GetFormatedNotificationMessageBody(sendResponse.NotificationBodyHtml);
                            else
                            {
                                rdomail.HTMLBody = "";
                                rdomail.BodyFormat = (int)OlBodyFormat.olFormatPlain;
                            }

                            // Marking the item as sent with the current user as sender makes it an
                            // outgoing message in the Sent folder.
                            rdomail.Sent = true;
                            rdomail.Sender = rdoSession.CurrentUser;
                            var request = new XHeaderRequest()
                            {
                                PortalId = session.PortalGuid,
                                MessageId = message.NewMessageDetails.MessageGuid,
                                PortalUser = session.Email
                            };
                            // These x-headers tie the copy to its portal, message GUID and portal
                            // user.
                            _xHeaderManager.SetXHeaders(rdomail,request);

                            // Falls back to the message's own subject when NewMessageDetails or
                            // its subject is null.
                            rdomail.Subject = message.NewMessageDetails?.Subject ?? message.Subject;
                            rdomail.SentOn = DateTime.Now;

                        }
                        else
                        {
                            _logger.Error("Cannot create mail item.");
                            return;
                        }

                        AddRecipients(message, cc, rdomail);

                        // Regular attachments, e-signature documents and shared folders go into
                        // one list in that order, and each gets a placeholder.
                        var mailAttachments = message.Attachments.Concat(message.ESignatureDocuments).Concat(message.Folders.Cast<MailAttachment>()).ToList();

                        if (mailAttachments.Any())
                        {
                             // The placeholders are added by value, which embeds the file contents
                             // in the item, so the temporary folder can be deleted recursively
                             // right afterwards.
                             var tempFolder = CfsHelper.CreateTempFolder();
                                AddPlaceholderAttachments(mailAttachments, tempFolder, rdomail.Attachments);
                            System.IO.Directory.Delete(tempFolder, true);
                        }

                        COlUtils.UpdateEmail2Categories(rdomail);

                        rdomail.Save();
                        // The ID is read after Save, once the item exists in the store.
                        itemID = rdomail.GetTorveliaItemId();
                    }

                });

            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
            return itemID;
        }


        /// <summary>
        /// Creates one .txt placeholder per attachment in tempFolder and attaches it at position 1.
        /// Example: a display name of "report.pdf" gives a file "report.pdf.txt" that appears as
        /// "report.pdf". A failure to attach one placeholder is logged and the loop moves on to the
        /// next.
        /// </summary>
        public static void AddPlaceholderAttachments(IEnumerable<MailAttachment> mailAttachments, string tempFolder, RDOAttachments attachments )
        {
            var attachmentsAlreadyPresent = new List<string>();

            foreach (var attachment in mailAttachments)
            {
                var displayNameOriginal = attachment.DisplayName;
                AttachmentTypeEnum attachmentTypeEnum =  AttachmentTypeEnum.Original;
                if (attachment.IsEsign)
                {
                    attachmentTypeEnum = AttachmentTypeEnum.ESignatures;
                }
                // This check comes after the e-signature check, so an item flagged as both is
                // treated as a folder.
                if (attachment.IsFolder)
                {
                    attachmentTypeEnum = AttachmentTypeEnum.Folders;
                }

                string placeholder =
                    SecureMessageSendUsingRest.CreateAttachmentPlaceholder(string.Empty, tempFolder, displayNameOriginal + ".txt", attachmentTypeEnum);


                attachmentsAlreadyPresent.Add(placeholder);
                try
                {
                    attachments.Add(placeholder, OlAttachmentType.olByValue, 1, System.IO.Path.GetFileName(attachment.DisplayName));
                }
                catch (System.Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }


        private static void AddRecipients(SecureMessageViewModel message, CComContainer comContainer,RDOMail rdoMail )
        {
            // Each recipient becomes an (address, display name) pair, and AddEx takes the name
            // first and then the address.
            Tuple<string, string>[] tos = message.NewMessageDetails.To.Select(x => new Tuple<string, string>(x, message.NewMessageDetails.GetName(x))).ToArray();
            Tuple<string, string>[] ccs = message.NewMessageDetails.Cc.Select(e => new Tuple<string, string>(e, message.NewMessageDetails.GetName(e))).ToArray();
            Tuple<string, string>[] bccs = message.NewMessageDetails.Bcc.Select(e => new Tuple<string, string>(e, message.NewMessageDetails.GetName(e))).ToArray();

            foreach (Tuple<string, string> to in tos)
            {
                // Each recipient COM object is registered with the container for release.
                // Recipients are added in To, Cc, Bcc order.
                comContainer.Add(rdoMail.Recipients.AddEx(to.Item2, to.Item1, "SMTP", OlMailRecipientType.olTo));
            }

            foreach (Tuple<string, string> cc in ccs)
            {
                comContainer.Add(rdoMail.Recipients.AddEx(cc.Item2, cc.Item1, "SMTP", OlMailRecipientType.olCC));
            }

            foreach (Tuple<string, string> bcc in bccs)
            {
                comContainer.Add(rdoMail.Recipients.AddEx(bcc.Item2, bcc.Item1, "SMTP", OlMailRecipientType.olBCC));
            }
        }
    }
}
