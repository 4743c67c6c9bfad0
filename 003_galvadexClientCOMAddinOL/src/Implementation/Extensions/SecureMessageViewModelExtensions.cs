/*
 * Extension methods that tie a secure-message view model to its Outlook mail item and to the
 * encrypted signature and extra-info data stored with the message. The view model keeps its mail
 * item in an RcwHolder: SetMailItem creates the holder, GetMailItem hands out copies bound to a
 * caller's CComContainer, AttachEventHandlers follows the holder's Disposing event, and
 * DisposeMailItem or TryDisposeAllMailItems release it depending on whether other view models
 * share the same MessageGuid. The X-header helpers read headers from the mail item into the view
 * model's XHeaders dictionary so later lookups can be answered from it. Other methods make the
 * message secure, reuse or build the signature block between the BEGIN/END markers, save drafts
 * through a session client, and send through Outlook with a second close-then-send pass. The
 * second class builds a fresh signature block from an XML record of the message.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using Fasterflect;
using Microsoft.Office.Interop.Outlook;
using SecMsg.ClientLib;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class SecureMessageViewModelExtensions
{
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// GenerateSignature searches NotificationBody for these markers to reuse an existing block,
    /// and MakeE2k in the second class writes the same marker text as literals.
    /// </summary>
    public const string MESSAGE_KEY_START = "--------------- BEGIN E-MAIL2 SIGNATURE ---------------";
    public const string MESSAGE_KEY_END = "--------------- END E-MAIL2 SIGNATURE ---------------";

    /// <summary>
    /// Returns true when the message is already secure or after MakeSecureAction runs. Returns
    /// false after showing the disabled-ribbon message when no activation is marked IsDefault.
    /// Unlike MakeSecureUsingDefault, there is no fallback to a non-basic activation.
    /// </summary>
    public static bool MakeSecureWithUi(this SecureMessageViewModel message)
    {
        if (message.IsSecure)
        {
            logger.Info($"Message is already secure.");
            return true;
        }

        if (!message.IsSecure)
        {
            // The default activation is only checked for existence; MakeSecureAction receives the
            // whole view model, not this activation.
            var pen = message.UserActivations.FirstOrDefault(pi => pi.IsDefault);
            if (pen == null)
            {
                ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody], SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);
                logger.Info($"Can't make message secure becaues there is no default account in the view model.");
                return false;
            }
        }

        SecureMessageViewModel.MakeSecureAction(message);
        logger.Info($"Message was made secure because user attached a file/e-sig document.");
        return true;
    }

    /// <summary>
    /// Decrypts the item's existing extra-info string into a CEncoding, sets the sender and body
    /// format under enc-msgDetails while keeping the other values, then encrypts it and writes it
    /// back. A null message or FromParticipant returns with nothing changed; a null e2mItem still
    /// does the encoding work, but the result is not stored.
    /// </summary>
    public static void SaveInfoToE2m(this SecureMessageViewModel message, CE2mItem e2mItem)
    {
        if (message == null)
        {
            logger.Warn("Message is null. Ignoring, probably shutting down/closing.");
            return;
        }

        var participant = message.FromParticipant;
        if (participant == null) return;
        var encoding = default(CEncoding);
        var deSt = string.Empty;
        // A null item or empty extra info starts from an empty encoding, so only the
        // enc-msgDetails child ends up in the result.
        if (!string.IsNullOrEmpty(e2mItem?.e2mExtraInfoStr))
        {
            deSt = CCryptoEngine.DecryptBase(e2mItem.e2mExtraInfoStr);
            encoding = new CEncoding(deSt);
        }
        else
            encoding = new CEncoding();

        encoding.CreateOrModifyChild("enc-msgDetails", msgDetails =>
        {
            msgDetails.SetValue("str-from", participant.EmailAddress);
            // Html maps to the mfHtml description, and every other body format maps to mfText.
            msgDetails.SetValue("str-format", message.Details.BodyFormat == MessageBodyFormatEnum.Html ? EMail2Format.mfHtml.GetEnumDescription() : EMail2Format.mfText.GetEnumDescription());
        });
        deSt = CCryptoEngine.EncryptBase(encoding.Encode());

        if (e2mItem != null)
        {
            e2mItem.e2mExtraInfoStr = deSt;
            logger.Debug("e2mItem.msgFromEmail={0}", e2mItem.msgFromEmail);
        }
    }

    /// <summary>
    /// The filter compares only MessageGuid, so the result includes message itself whenever it is
    /// in All.
    /// </summary>
    public static IEnumerable<SecureMessageViewModel> FindOthersOpen(this SecureMessageViewModel message) =>
        SecureMessageViewModel.All.Where(other => other.MessageGuid == message.MessageGuid);

    /// <summary>
    /// Takes the named child or a new empty one, lets action edit it, then writes it back with
    /// SetValue so a newly created child is attached to parent. Values already in an existing child
    /// are kept unless action overwrites them. Returns parent.
    /// </summary>
    private static CEncoding CreateOrModifyChild(this CEncoding parent, string childName, Action<CEncoding> action)
    {
        CEncoding child;
        if ((child = parent.GetValueAsChild(childName)) == null)
            child = new CEncoding();
        action(child);
        parent.SetValue(childName, child);
        return parent;
    }

    public static _MailItem GetMailItem(this SecureMessageViewModel viewModel, CComContainer cc)
    {
        // A null view model or a missing held item gives null; callers use the copy only inside
        // the using block of the container they pass.
        return viewModel?.GetItem<_MailItem>()?.GetCopy(cc);
    }

    public static ComposeAction GetComposeAction(this SecureMessageViewModel viewModel)
    {
        // A null ComposeAction on the view model maps to ComposeAction.None.
        if (viewModel.ComposeAction != null)
        {
            return (ComposeAction)viewModel.ComposeAction;
        }

        return ComposeAction.None;
    }

    public static void AttachEventHandlers(this SecureMessageViewModel viewModel, Action<_MailItem> attachEvents, Action<_MailItem> detachEvents)
    {
        // The held item must be an RcwHolder<_MailItem>; otherwise holder is null and reading
        // Value throws NullReferenceException.
        var holder = viewModel.GetItem<_MailItem>() as RcwHolder<_MailItem>;
        var mailItem = holder.Value;
        attachEvents(mailItem);
        // Will be disposed when original window is gone.
        EventHandler<RcwHolderDisposingEventArgs> onDisposing = null;
        // The handler is declared before it is assigned so the lambda can unsubscribe itself.
        // detachEvents is given the holder's Value at disposal time, not the item captured when
        // attaching.
        onDisposing = (sender, rcwHolderDisposingEventArgs) =>
        {
            detachEvents(holder.Value);
            holder.Disposing -= onDisposing;
        };
        holder.Disposing += onDisposing;
    }

    /// <summary>
    /// With makeFinal, DisposeFinal is called only when the container is an RcwHolder; any other
    /// container is left alone. Without it, plain Dispose is used.
    /// </summary>
    public static void DisposeMailItem(this SecureMessageViewModel viewModel, bool makeFinal = false)
    {
        var itemContainer = viewModel.GetItem<_MailItem>() as IDisposable;
        if (makeFinal)
        {
            (itemContainer as RcwHolder<_MailItem>)?.DisposeFinal();
        }
        else
        {
            itemContainer?.Dispose();
        }
    }

    /// <summary>
    /// Example: two view models share a MessageGuid. Closing the first disposes only its own
    /// instance, because the other one still exists; closing the second, now the only one,
    /// final-disposes.
    /// </summary>
    public static void TryDisposeAllMailItems(this SecureMessageViewModel viewModel)
    {
        var otherGuids = SecureMessageViewModel.All.Where(vm => vm != viewModel && vm.MessageGuid == viewModel.MessageGuid).ToList();
        if (otherGuids.Any())
        {
            // Preserve for others, this one, just the instance.
            DisposeMailItem(viewModel);
        }
        else
        {
            // Last guy out, using guid reference. Let's final-dispose it.
            DisposeMailItem(viewModel, true);
        }
    }

    /// <summary>
    /// FindE2K yields the start and length of the key inside NotificationBody, and that substring
    /// is returned. Not found gives null, and any exception from the search or the substring is
    /// also turned into null.
    /// </summary>
    public static string GetOriginalE2k(this SecureMessageViewModel message)
    {
        int startPosition = 0, length = 0;
        try
        {
            if (CE2mItem.FindE2K(message.NotificationBody, out startPosition, out length))
            {
                return message.NotificationBody.Substring(startPosition, length);
            }
            else
            {
                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    public static void ExtractXHeaders(this SecureMessageViewModel message, _MailItem mailItem, out bool fallbackUsed)
    {
        // fallbackUsed is passed straight through from GetXHeaders for these nine header names.
        var headers = mailItem.GetXHeaders(out fallbackUsed, new[] {
            "X-Secure-Message-Id",
            "X-Secure-Message-RetrievedDate",
            "X-Secure-Message-Allow-Content-Save",
            "X-Secure-Message-Standard-Template",
            "X-Secure-Message-PortalId",
            "X-Secure-Message-PortalUser",
            "X-Secure-Message-Action",
            "X-Secure-Message-PreCreateTaskId",
            "X-Secure-Message-SyncSent"
        });
        // Keys are copied into a list first so headers is not changed while it is being
        // enumerated. Removing the null entries keeps headers that are missing on the item from
        // overwriting values already cached in XHeaders.
        var nulls = headers.Where(kvp => kvp.Value == null).Select(kvp => kvp.Key).ToList();
        foreach(var nullKey in nulls)
        {
            headers.Remove(nullKey);
        }

        foreach (var kvp in headers)
        {
            message.XHeaders[kvp.Key] = kvp.Value;
        }
    }

    public static string GetXHeader(this SecureMessageViewModel message, _MailItem mailItem, string name)
    {
        // The lookup builds a case-insensitive copy of XHeaders, so "x-secure-message-id" finds
        // "X-Secure-Message-Id". A cached null counts as a miss, so a header that was absent is
        // read from the mail item again on every call.
        var prev = message.XHeaders.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase).TryGet(name);
        if (prev != null) return prev;
        var value = mailItem.GetXHeader(name);
        // The value is cached under name exactly as passed, even when it is null.
        message.XHeaders[name] = value;
        return value;
    }

    public static void SetXHeader(this SecureMessageViewModel message, _MailItem mailItem, string name, string value)
    {
        ((MailItem)mailItem).SetXHeader(name, value);
        message.XHeaders[name] = value;
    }

    /// <summary>
    /// The caller-info attributes are recorded on the new holder. Each call creates a new holder
    /// that replaces the one the view model held, and OutlookId is updated from the item.
    /// </summary>
    public static void SetMailItem(this SecureMessageViewModel viewModel, _MailItem item, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "", [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
    {
        var holder = RcwHolderFactory.Create<_MailItem>();
        holder.SetValue(item, memberName, sourceFilePath, sourceLineNumber);
        viewModel.SetItem<RcwHolder<_MailItem>, _MailItem>(holder);
        viewModel.OutlookId = item.GetTorveliaItemId();
    }

    public static bool HasMailItem(this SecureMessageViewModel viewModel)
    {
        var holder = viewModel.GetItem<_MailItem>() as RcwHolder<_MailItem>;
        // False both when no holder is set and when the holder is empty.
        return !(holder is null) && holder.HasValue;
    }

    public static void SaveToWeb(this SecureMessageViewModel message, _MailItem mailItem)
    {
        var itemId = mailItem.GetTorveliaItemId();
        // Cache it off for others, resuming later.
        var info = new SecureMessageDraftInfo(message.NewMessageDetails.ParentMessageGuid);
        info.Extract(message);
        AddinModule.CurrentInstance.DraftCache.Insert(itemId, info);

        var hasChange = false;
        MessageExtractor.ExtractBodyInto(mailItem, message.NewMessageDetails, true, out hasChange);
        MessageExtractor.ExtractRecipientsInto(mailItem, message.NewMessageDetails, true);
        // A null PenInfo passes a null binding to the session lookup.
        var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.PenInfo?.Binding);
        // The task is started but not awaited, so SaveToWeb returns before the save finishes.
        SaveMessageAsync(message, session);
    }

    private static async Task SaveMessageAsync(SecureMessageViewModel vm, Session session)
    {
        // The client is awaited first and the save runs with CancellationToken.None, so it cannot
        // be cancelled from here.
        var client = await session.GetClient(true, false);
        await client.SaveMessage(vm, CancellationToken.None);
    }

    /// <summary>
    /// Uses the IsDefault activation, or else the first non-basic one, to set PenInfo, mark the
    /// message secure, enable tracking and sharing, and expand the details. Editing is switched on
    /// only for the DraftUnsecure, View and Received states. An already secure message returns true
    /// untouched; no usable activation returns false with nothing changed.
    /// </summary>
    public static bool MakeSecureUsingDefault(this SecureMessageViewModel m)
    {
        if (m.IsSecure) return m.IsSecure;
        var defaultAct =
            m.UserActivations
            .FirstOrDefault(a => a.IsDefault);
        if (defaultAct == null)
            defaultAct = m.UserActivations
                .FirstOrDefault(a => !a.IsBasic);
        if (defaultAct != null)
        {
            m.PenInfo = defaultAct;
            m.IsSecure = true;
            m.Options.AllowTracking = true;
            m.Options.ShareTracking = true;
            m.IsDetailsExpanded = true;
            if (m.State == PelleMexState.DraftUnsecure ||
                m.State == PelleMexState.View ||
                m.State == PelleMexState.Received)
                m.SetEditing(true);
            return true;
        }
        else
            return false;
    }

    public static async Task WaitForPrecreate(this SecureMessageViewModel m)
    {
        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        // The loop polls every 50 ms for PreCreateTask to appear. The stopwatch runs around each
        // delay, so about 100 polls fit inside the 5 second limit.
        while(m.NewMessageDetails.PreCreateTask == null && sw.Elapsed < TimeSpan.FromSeconds(5))
        {
            sw.Start();
            await Task.Delay(TimeSpan.FromMilliseconds(50));
            sw.Stop();
        }

        // If no task appeared within the limit, the method returns without waiting. An exception
        // from the task reaches the caller.
        if (m.NewMessageDetails.PreCreateTask != null)
        {
            await m.NewMessageDetails.PreCreateTask;
        }
    }

    public static void UpdateMailItem(this SecureMessageViewModel message, _MailItem mailItem)
    {
        string e2k = message.NotificationBody;
        int start = 0, end = 0;
        // Only a body that contains a key is updated; otherwise the mail item is left unchanged.
        if (CE2mItem.FindE2K(e2k, out start, out end))
        {
            // Found/replacing previous E2K.
            var keyPart = e2k.Substring(start, end);
            // The found key part is passed along with the current body and its format, mapped to
            // the matching Outlook body format.
            COlUIHandler.UpdateMailItemBody(mailItem, null, message.Details.Body, message.Details.BodyFormat == MessageBodyFormatEnum.Html ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain, keyPart);
        }
    }

    public static void ConvertOutlookAttachments(this SecureMessageViewModel message)
    {
        using (var cc = new CComContainer())
        {
            var mailItem = message.GetMailItem(cc);
            var cmd = (AddSecureFileCommand)message.AddSecureFileCommand;
            // Attachments are removed from the Outlook item before the upload starts. If the
            // upload fails for any reason but their size, they are put back on the item.
            var uploadPaths = mailItem.RemoveAttachments().ToList();
            // Run off-thread, would normally be extracted via UI thread.
            Task.Run(async () => 
            {
                try
                {
                    await cmd.AddAttachments(uploadPaths);
                }
                catch (System.IO.FileLoadException ex)
                {
                    // Attachents too large. 
                    logger.Error($"File attached to outlook message was too large. Have to remove.");
                    // The {size} placeholder is filled with the exception's message. Attachments
                    // are not put back on this path.
                    ToolbarMessage.ShowMessage(
                        SecMsgResources.Instance["*" + SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.MESSAGE].Replace("{size}", ex.Message),
                        SecMsgResources.Instance[SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.TITLE],
                        EMail2MsgBoxType.e2mOK
                    );
                }
                catch(Exception ex)
                {
                    logger.Error(ex, "Can't attach attachment from OL.");
                    // The restore opens its own CComContainer and runs through the Runner, because
                    // the outer container's using block may already have ended.
                    await AddinModule.CurrentInstance.Runner.Run(() => { using (var restore = new CComContainer()) message.GetMailItem(restore)?.AddAttachments(uploadPaths); });
                }
            });
        }
    }

    /// <summary>
    /// True only when Allow-Content-Changes is not "False", Allow-Content-Save is not "False", and
    /// SyncSent is not "Processed". A missing header reads as null and so counts as allowed.
    /// Example: with only SyncSent set to "Processed", the result is false.
    /// </summary>
    public static bool IsHidden(this SecureMessageViewModel message)
    {
        using (var cc = new CComContainer())
        {
            var mailItem = message.GetMailItem(cc);

            var processed = message.GetXHeader(mailItem, "X-Secure-Message-SyncSent") == "Processed";
            // Allow-Content-Changes is not in the ExtractXHeaders list, so its first lookup always
            // reads from the mail item.
            var contentChangesAllowed = message.GetXHeader(mailItem, "X-Secure-Message-Allow-Content-Changes") != "False";
            var allowSaveConfirmation = message.GetXHeader(mailItem, "X-Secure-Message-Allow-Content-Save");
            if (!contentChangesAllowed)
            {
                logger.Info($"Message was auto-retrieved.");                
            }

            return contentChangesAllowed && allowSaveConfirmation != "False" && !processed;
        }
    }

    /// <summary>
    /// Each message is handled separately: a failure is logged and the loop moves on, and an item
    /// is saved only when HideMessageIfNeeded reports a change.
    /// </summary>
    public static void Hide(this IEnumerable<SecureMessageViewModel> items)
    {
        foreach (var message in items)
        {
            try
            {
                if (Messages.MessageHiding.HideMessageIfNeeded(null, message))
                {
                    using (var cc = new CComContainer())
                        message.GetMailItem(cc).Save();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't hide message. Skipping.");
            }
        }
    }

    /// <summary>
    /// A null RetrievalStatus is set on the view model from IsRetrieved before anything else. An
    /// existing block found in NotificationBody is returned as is, markers included. Otherwise a
    /// new block is built from the status string followed by E2k, encrypted and pretty-printed.
    /// Enum.Parse throws if RetrievalStatus holds a name outside Ee2mRetrievalStatus.
    /// </summary>
    public static string GenerateSignature(this SecureMessageViewModel msg)
    {
        if (msg.RetrievalStatus == null)
        {
            msg.RetrievalStatus = msg.IsRetrieved
                ? Ee2mRetrievalStatus.rsRetrieved.ToString()
                : Ee2mRetrievalStatus.rsUnknown.ToString();
        }

        string signatureBlock = "";

        if (msg.NotificationBody != null)
        {
            // Parse out the previous sig to find if there was an E2K signature
            var startKey = msg.NotificationBody.IndexOf(MESSAGE_KEY_START);
            // A missing end marker (IndexOf of -1) fails the check, and a new block is generated
            // instead.
            var endIndex = msg.NotificationBody.IndexOf(MESSAGE_KEY_END);
            var endKey = endIndex + MESSAGE_KEY_END.Length;
            // Example: a start marker at 10 and an end marker at 200 give a block from 10 to just
            // past the end marker. An end marker that finishes before the start marker begins
            // fails the last check.
            if (startKey >= 0 && endIndex >= 0 && endKey > startKey)
            {
                signatureBlock = msg.NotificationBody.Substring(startKey, endKey - startKey);
            }
        }


        if (!String.IsNullOrEmpty(signatureBlock))
        {
            // Return the original
            return signatureBlock;
        }
        else
        {
            // Generate new 
            return MESSAGE_KEY_START + "\r\n" +
                CCryptoEngine.PrettyPrint64(CCryptoEngine.Encrypt(
                    CEnumHelper.RetrievalStatusToString((Ee2mRetrievalStatus) Enum.Parse(typeof(Ee2mRetrievalStatus), msg.RetrievalStatus)) +
                    msg.E2k)) + "\r\n" +
                MESSAGE_KEY_END;
        }
    }

    public static async Task SendMailWithWorkaround(this SecureMessageViewModel message)
    {
        var first = false;
        // The first pass tries a direct Send. Whether or not that works, the item is then
        // displayed and its inspector minimized, with any error there ignored.
        await AddinModule.CurrentInstance.Runner.Run(() =>
        {
            using (var cc = new CComContainer())
            {
                var mailItem = message.GetMailItem(cc);
                try
                {
                    mailItem.Send();
                    first = true;
                }
                catch
                {
                    logger.Info($"Send() on inline-response. Trying 'alternate' method.");
                }

                try
                {
                    mailItem.Display(false);
                    // The inspector is added to cc so it is handled together with the mail item
                    // copy.
                    var inspector = cc.Add(mailItem.GetInspector);
                    inspector.WindowState = OlWindowState.olMinimized;
                }
                catch
                {

                }
            }
        });
        // first is set inside the runner callback and read only after it has been awaited, so it
        // reflects the outcome of the first pass.
        if (first)
        {
            return;
        }

        // The second pass runs only when the direct Send threw, after a 100 ms pause, using a
        // fresh item copy and container.
        await Task.Delay(100);
        await AddinModule.CurrentInstance.Runner.Run(() =>
        {
            using (var cc = new CComContainer())
            {
                var mailItem = message.GetMailItem(cc);
                try
                {
                    // Closing with olSave before Send() is the alternate path for items that would
                    // not send directly. A failure here is logged and then passed on to the caller.
                    mailItem.Close(OlInspectorClose.olSave);
                    mailItem.Send();
                }
                catch(Exception ex)
                {
                    logger.Error(ex, $"Could not send.");
                    throw;
                }
            }
        });
    }
}
}

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class SecureMessageViewModelToE2m
{
    /// <summary>
    /// Builds a new block: the status string is put before the XML from CreateE2k, encrypted with
    /// EncryptBase without pretty-printing, and wrapped in marker lines matching the constants
    /// above. Each call produces a different msgrefid, because GetPath chooses a random file name.
    /// </summary>
    public static string MakeE2k(this SecureMessageViewModel message, Ee2mRetrievalStatus status)
    {
        return "--------------- BEGIN E-MAIL2 SIGNATURE ---------------\r\n" +
               CCryptoEngine.EncryptBase(
                   CEnumHelper.RetrievalStatusToString(status)
                   + message.CreateE2k()) + "\r\n" +
               "--------------- END E-MAIL2 SIGNATURE ---------------";
    }

    /// <summary>
    /// PenInfo and FromParticipant must be non-null. The two id fields are always -1, and the
    /// values are inserted into the XML as they are.
    /// </summary>
    private static string CreateE2k(this SecureMessageViewModel message)
    {
        var path = GetPath(message);
        return $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<data>
	<host>{message.PenInfo.ServicesUrl}</host>
	<serviceguid>{message.PenInfo.PenGuid}</serviceguid>
	<mailguid>{message.MessageGuid}</mailguid>
	<mailid>-1</mailid>
	<parentmailid>-1</parentmailid>
	<msgrefid>{path}</msgrefid>
	<sender>{message.FromParticipant.EmailAddress}</sender>
</data>";

    }

    private static string GetMessageInfo(SecureMessageViewModel message)
    {
        var format = (message.IsNotificationHtml == false ? "text" : "html");
        return $@"<?xml version=""1.0"" encoding=""utf-8""?>
<data>
  <enc-msgdetails>
    <str-from>{message.FromParticipant.EmailAddress}</str-from>
    <str-format>{message.Details.BodyFormat.ToString().ToLower()}</str-format>
  </enc-msgdetails>
  <str-retrievalstatus>HD</str-retrievalstatus>
  <str-hiddenretrievalstatus>IM</str-hiddenretrievalstatus>
  <dt-updated>{DateTime.Now:yyyy.MM.dd - HH:mm:ss:fff}</dt-updated>
  <int-errorcode>201</int-errorcode>
  <str-imbody><![CDATA[{message.NotificationBody}]]></str-imbody>
  <str-imbodyformat>{format}</str-imbodyformat>
</data>";
    }

    /// <summary>
    /// Joins the storage subfolder for the pen's guid under the message cache folder with a random
    /// name from GetRandomPassword(18) and an .e2m extension.
    /// </summary>
    private static string GetPath(SecureMessageViewModel message)
    {
        return System.IO.Path.Combine(
            CfsHelper.GetStorageSubFolder(
                CConfig.messageCacheFolder,
                message.PenInfo.PenGuid,
                200),
            CUtils.GetRandomPassword(18) + ".e2m");
    }
}

}
