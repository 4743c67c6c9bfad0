using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Workflow;
using galvadex.Client.COMAddin.OL.ViewModels;
using Microsoft.Office.Interop.Outlook;
using NLog;
using RestSharp;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using Exception = System.Exception;
using MessageAction = torvelia.Client.ToolbarUi.ViewModels.NewMessageDetailsViewModel.MessageAction;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// Sets up the slip of a message being composed: a resumed draft, a new basic or secure
    /// message, or a secure reply, reply-all or forward. It chooses the account, fills the
    /// accounts the user may pick from, resets the options, links a forwarded message's files, and
    /// creates the message on the service in the background (with a login when the session needs
    /// one), so it is ready to send. One instance serves one compose window; it is called on
    /// Outlook's thread.
    /// </summary>
    public class MessageComposer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly object sync = new object();

        /// <summary>
        /// The account the service message was (or is being) created for; a new account means a
        /// new service message.
        /// </summary>
        private IAccountBinding preCreatedFor;

        /// <summary>
        /// Where background failures of this compose window go (the pane's error display), once a
        /// set-up call has given one.
        /// </summary>
        private System.Action<Exception> errorHandler;

        #region Drafts

        /// <summary>
        /// Resumes a draft whose state is stored, in the account's session under the item's draft
        /// key or in the add-in's draft cache under the item's id. Returns false when neither holds
        /// it, or its account is gone, so the caller sets the item up as a new message. Otherwise
        /// the state is restored in the background: the account's portal details, options,
        /// attachments and panel states, then the service message is checked (a draft already sent
        /// is reported to onError) or, when the draft has none yet, created.
        /// </summary>
        public bool SetupDraft(SecureMessageViewModel message, _MailItem mailItem, System.Action<Exception> onError, bool isSentItem)
        {
            errorHandler = onError ?? errorHandler;
            if (message.NewMessageDetails == null)
            {
                message.SetEditing(null);
            }

            var draft = DraftKey.LoadDraft(message, isSentItem);
            var info = draft?.Item2;
            if (info == null)
            {
                var itemId = mailItem?.GetTorveliaItemId();
                if (itemId != null)
                {
                    AddinModule.CurrentInstance.DraftCache.TryGet(itemId, out info);
                }
            }
            if (info == null)
            {
                logger.Info("No stored state for this draft; setting it up as a new message.");
                return false;
            }

            // The same lookup SecureMessageDraftInfo.Insert makes; without a binding it can't
            // restore the account.
            var binding = (!string.IsNullOrEmpty(info.PortalUser)
                              ? SecureAccountBinding.All.FirstOrDefault(b => b.PortalGuid == info.PortalGuid && b.PortalUser == info.PortalUser)
                              : null)
                          ?? SecureAccountBinding.All.FirstOrDefault(b => info.ActivationGuid != null && b.ActivationGuid == info.ActivationGuid);
            if (binding == null)
            {
                logger.Info($"Draft of {info.PortalUser} ({info.PortalGuid:D}) has no account any more; setting it up as a new message.");
                return false;
            }

            logger.Info($"Resuming draft {info.MessageGuid} of {binding.PortalUser}.");
            draft?.Item1?.Insert(message);
            message.NewMessageDetails.DraftKey = draft?.Item1;
            message.Binding = binding;
            LoadUserActivations(message, info.Action == MessageAction.New || info.Action == MessageAction.NewBasic);
            // Insert picks the pen of the draft's account from the offered ones.
            PenFor(message, binding);
            _ = RestoreDraft(message, info, binding);
            return true;
        }

        private async Task RestoreDraft(SecureMessageViewModel message, SecureMessageDraftInfo info, SecureAccountBinding binding)
        {
            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                if (session == null)
                {
                    throw new BindingException(binding, ToolbarErrorCodes.BindingSessionExpired, $"No session for {binding.PortalUser}; can't resume the draft.");
                }
                var client = await session.GetClient(true, false);
                AccountAuthentication.SetupAutoAuthenticationUi(message, client, message.Token);
                message.Client = client;

                await info.Insert(message, client);
                // Insert sets the pen; the account of the restored message follows it.
                message.Binding = message.PenInfo?.Binding ?? binding;
                message.SetUploadLimitTexts(Configuration.MaxUpload5GB);

                if (message.NewMessageDetails.MessageGuid != default(Guid))
                {
                    // Throws AlreadySent when the draft went out in the meantime.
                    await client.LoadDraft(message, message.Token);
                    lock (sync)
                    {
                        preCreatedFor = message.Binding;
                    }
                }
                else
                {
                    await StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                }
            }
            catch (OperationCanceledException)
            {
                logger.Info("Resuming the draft was cancelled.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't resume the draft.");
                errorHandler?.Invoke(ex);
            }
        }

        #endregion

        #region New messages

        /// <summary>
        /// A new message that starts basic (not secure). The user's accounts are offered so that
        /// switching to secure (by the switch button or by attaching a secure file) picks the
        /// default one; once it does, the message is created on the service for that account.
        /// </summary>
        public async Task SetupNewBasic(_MailItem mailItem, SecureMessageViewModel message, System.Action<Exception> onError)
        {
            errorHandler = onError ?? errorHandler;
            try
            {
                // A message the user has already made secure stays so.
                if (message.PenInfo == null || message.PenInfo.IsBasic)
                {
                    message.SetBasic();
                }
                if (message.NewMessageDetails == null)
                {
                    message.SetEditing(null);
                }
                message.NewMessageDetails.Action = message.IsSecure ? MessageAction.New : MessageAction.NewBasic;
                message.NewMessageDetails.ParentMessageGuid = Guid.Empty;

                message.React(() => message.PenInfo, () =>
                {
                    if (message.PenInfo == null || message.PenInfo.IsBasic)
                    {
                        return;
                    }
                    message.Binding = message.PenInfo.Binding;
                    if (message.NewMessageDetails.Action == MessageAction.NewBasic)
                    {
                        message.NewMessageDetails.Action = MessageAction.New;
                    }
                    message.SetUploadLimitTexts(Configuration.MaxUpload5GB);
                    _ = StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                });

                var portalInfoTasks = LoadUserActivations(message, true);
                if (message.IsSecure)
                {
                    message.Binding = message.PenInfo.Binding ?? message.Binding;
                    _ = StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                }
                await Task.WhenAll(portalInfoTasks);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't set up the new basic message.");
                onError?.Invoke(ex);
            }
        }

        /// <summary>
        /// A new secure message. The account is the one chosen for it (the message's, its pen's,
        /// the account of its "X-Secure-Message-PortalId/-PortalUser" headers or of a legacy key),
        /// else the default account or the first usable one; with none at all the user is asked to
        /// log in. The message is then made secure with fresh options and created on the service.
        /// A command waiting for this compose window (PreCreateTaskId) is given its view model,
        /// also when no account could be had and the message stays as it is.
        /// </summary>
        public async Task SetupNew(_MailItem mailItem, CE2mItem e2mItem, SecureMessageViewModel message, System.Action<Exception> onError)
        {
            errorHandler = onError ?? errorHandler;
            try
            {
                var binding = FindBinding(message) ?? FromLegacyKey(e2mItem)
                              ?? SecureAccountBinding.Default ?? SecureAccountBinding.Available.FirstOrDefault();
                if (binding == null)
                {
                    logger.Info("No account for the new secure message; asking the user to log in.");
                    binding = await AccountAuthentication.DiscoverAndAuthenticateInDialog();
                }
                if (binding == null)
                {
                    logger.Info("No account; the message stays basic.");
                    TriggerWaitingCommand(message);
                    return;
                }

                LoadUserActivations(message, true);
                message.Binding = binding;
                message.PenInfo = PenFor(message, binding);
                if (message.NewMessageDetails == null || !message.IsEditing)
                {
                    message.SetEditing(true);
                }
                message.NewMessageDetails.Action = MessageAction.New;
                message.NewMessageDetails.ParentMessageGuid = Guid.Empty;

                if (!message.PreCreateMessage(binding))
                {
                    return;
                }
                message.CanUserChangeActivation = true;
                message.SetUploadLimitTexts(Configuration.MaxUpload5GB);

                var preCreate = StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                TriggerWaitingCommand(message);
                await preCreate;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't set up the new secure message.");
                TriggerWaitingCommand(message);
                onError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Hands the view model to the command that created this compose window and waits for it
        /// (Share secure file, Share folder, Send for approval); only its first hand-over counts.
        /// </summary>
        private static void TriggerWaitingCommand(SecureMessageViewModel message)
        {
            if (!string.IsNullOrEmpty(message.PreCreateTaskId))
            {
                SecureMessagingEventHook.TriggerHook(message.PreCreateTaskId, message);
            }
        }

        #endregion

        #region Responses

        public void SetupReply(_MailItem mailItem, CE2mItem e2mItem, SecureMessageViewModel message, SecureMessageViewModel parentMessage)
        {
            SetupResponse(MessageAction.Reply, e2mItem, message, parentMessage);
        }

        public void SetupReplyAll(_MailItem mailItem, CE2mItem e2mItem, SecureMessageViewModel message, SecureMessageViewModel parentMessage)
        {
            SetupResponse(MessageAction.ReplyAll, e2mItem, message, parentMessage);
        }

        /// <summary>
        /// Like a reply, and the forwarded message's files, e-signature documents and folders come
        /// along linked: they are not uploaded again but attached to the new message on the
        /// service when it is sent. Recalled ones are left out.
        /// </summary>
        public void SetupForward(_MailItem mailItem, CE2mItem e2mItem, SecureMessageViewModel message, SecureMessageViewModel parentMessage)
        {
            if (SetupResponse(MessageAction.Forward, e2mItem, message, parentMessage) && parentMessage != null)
            {
                LinkParentAttachments(message, parentMessage);
            }
        }

        /// <summary>
        /// A response goes out from the account that holds the message it answers (the caller's
        /// choice, else the parent's, else the one of the parent's legacy key, else the default),
        /// and its account can't be changed. Options start fresh; the service message is created
        /// as a response to the parent, which keeps it in the same conversation.
        /// </summary>
        private bool SetupResponse(MessageAction action, CE2mItem e2mItem, SecureMessageViewModel message, SecureMessageViewModel parentMessage)
        {
            try
            {
                var binding = FindBinding(message) ?? FindBinding(parentMessage) ?? FromLegacyKey(e2mItem) ?? SecureAccountBinding.Default;
                if (binding == null)
                {
                    logger.Warn($"No account for the {action}; it stays a basic message.");
                    return false;
                }

                LoadUserActivations(message, false);
                message.Binding = binding;
                message.PenInfo = PenFor(message, binding);
                if (message.NewMessageDetails == null)
                {
                    message.SetEditing(null);
                }
                message.NewMessageDetails.Action = action;
                message.NewMessageDetails.ParentMessageGuid = parentMessage?.MessageGuid ?? ParentGuidFromLegacyKey(e2mItem);

                if (!message.PreCreateMessage(binding))
                {
                    return false;
                }
                message.CanUserChangeActivation = false;
                message.SetUploadLimitTexts(Configuration.MaxUpload5GB);

                logger.Info($"{action} to {message.NewMessageDetails.ParentMessageGuid} from {binding.PortalUser}.");
                _ = StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Can't set up the {action}.");
                errorHandler?.Invoke(ex);
                return false;
            }
        }

        private static void LinkParentAttachments(SecureMessageViewModel message, SecureMessageViewModel parentMessage)
        {
            foreach (var att in parentMessage.Attachments.Where(a => !a.IsRecalled).ToList())
            {
                message.Attachments.Add(PelleMexVMFactory.AssignAttachmentCommands(message, CopyLinked(att, new MailAttachment()), null));
            }
            foreach (var doc in parentMessage.ESignatureDocuments.Where(a => !a.IsRecalled).ToList())
            {
                var copy = (ESignatureAttachmentViewModel)CopyLinked(doc, new ESignatureAttachmentViewModel(doc.ServiceUrl));
                PelleMexVMFactory.AssignAttachmentCommands(message, copy, null);
                message.ESignatureDocuments.Add(copy);
            }
            foreach (var folder in parentMessage.Folders.Where(a => !a.IsRecalled).ToList())
            {
                var copy = (FolderAttachmentViewModel)CopyLinked(folder, new FolderAttachmentViewModel());
                PelleMexVMFactory.AssignAttachmentCommands(message, copy, null);
                message.Folders.Add(copy);
            }
            logger.Info($"Linked {message.Attachments.Count(a => a.IsLinked)} file(s), {message.ESignatureDocuments.Count(a => a.IsLinked)} document(s) and {message.Folders.Count(a => a.IsLinked)} folder(s) of {parentMessage.MessageGuid}.");
        }

        /// <summary>
        /// The fields the draft snapshot keeps for an attachment (SecureMessageDraftInfo), marked
        /// as linked, included and part of a message being composed.
        /// </summary>
        private static MailAttachment CopyLinked(MailAttachment source, MailAttachment copy)
        {
            copy.BindingKey = source.BindingKey;
            copy.AttachmentGuid = source.AttachmentGuid;
            copy.MessageGuid = source.MessageGuid;
            copy.DisplayName = source.DisplayName;
            copy.Size = source.Size;
            copy.Status = source.Status;
            copy.AttachmentStatus = source.AttachmentStatus;
            copy.OutlookMailItemId = source.OutlookMailItemId;
            copy.IsEsign = source.IsEsign;
            copy.IsFolder = source.IsFolder;
            copy.IsLinked = true;
            copy.IsIncluded = true;
            copy.IsCompose = true;
            return copy;
        }

        #endregion

        #region Pre-create

        /// <summary>
        /// Creates the message on the service for the message's account, in the background, and
        /// returns that work (also kept as NewMessageDetails.PreCreateTask, which sending and
        /// attaching wait for). The client of the account logs in again when the session needs it
        /// (the pane's login). Calling it again for the same account returns the same work unless it
        /// failed; for another account the earlier work is cancelled and a new message created. A
        /// basic message, or one without an account, has nothing to create. The action names what
        /// the message is being prepared for, in the log.
        /// </summary>
        public Task StartPreCreateWithLogin(SecureMessageViewModel message, MessageActionEnum action)
        {
            if (message == null)
            {
                return Task.CompletedTask;
            }
            if (message.NewMessageDetails == null)
            {
                message.SetEditing(null);
            }
            var details = message.NewMessageDetails;
            var binding = message.PenInfo?.Binding ?? message.Binding;
            if (binding == null || message.PenInfo?.IsBasic == true)
            {
                logger.Debug($"Not pre-creating ({action}): the message is not secure.");
                return Task.CompletedTask;
            }

            lock (sync)
            {
                var current = details.PreCreateTask;
                var sameAccount = preCreatedFor == null || preCreatedFor == binding;
                if (sameAccount && current != null && !(current.IsCompleted && details.MessageGuid == default(Guid)))
                {
                    // Running, or done with a message: the one message of this compose window.
                    preCreatedFor = binding;
                    return current;
                }
                if (sameAccount && current == null && details.MessageGuid != default(Guid))
                {
                    // A resumed draft: its message exists on the service already.
                    preCreatedFor = binding;
                    return Task.CompletedTask;
                }

                if (!sameAccount)
                {
                    logger.Info($"Account changed to {binding.PortalUser}; creating the message again.");
                    details.PreCreateCancellationTokenSource?.Cancel();
                    details.MessageGuid = default(Guid);
                }
                else if (current != null)
                {
                    logger.Info($"Creating the message for {binding.PortalUser} failed before; trying again.");
                }

                var tokenSource = new CancellationTokenSource();
                details.PreCreateCancellationTokenSource = tokenSource;
                details.PreCreateTask = PreCreate(message, binding, action, tokenSource.Token);
                preCreatedFor = binding;
                return details.PreCreateTask;
            }
        }

        /// <summary>
        /// Completes with the service's answer, or with null when the message could not be created
        /// (the failure is logged and reported to the error handler). Completing rather than
        /// failing lets a send that waits for it end with "no message" instead of waiting on.
        /// </summary>
        private async Task<PreCreateMessageResponse> PreCreate(SecureMessageViewModel message, IAccountBinding binding, MessageActionEnum action, CancellationToken token)
        {
            var details = message.NewMessageDetails;
            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                if (session == null)
                {
                    logger.Warn($"No session for {binding.PortalUser}; can't create the message ({action}).");
                    return null;
                }
                var client = await session.GetClient(true, false);
                AccountAuthentication.SetupAutoAuthenticationUi(message, client, message.Token);

                logger.Info($"Creating {details.Action} message for {binding.PortalUser} ({action}).");
                var result = await client.ExecuteTaskAsync(new PreCreateMessage
                {
                    ActionCode = details.Action.ToString(),
                    ParentGuid = details.ParentMessageGuid != Guid.Empty ? details.ParentMessageGuid : (Guid?)null
                }, Method.POST, token);
                var response = result?.Response;
                global::SecMsg.ClientLib.SecureMessagingRestClient.ThrowIfErrors(response?.ResponseStatus, response);

                if (!token.IsCancellationRequested)
                {
                    details.MessageGuid = response?.MessageGuid ?? default(Guid);
                    logger.Info($"Created message {details.MessageGuid} for {binding.PortalUser}.");
                }
                return response;
            }
            catch (OperationCanceledException)
            {
                logger.Info($"Creating the message for {binding.PortalUser} was cancelled.");
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Can't create the message for {binding.PortalUser}.");
                if (!token.IsCancellationRequested)
                {
                    errorHandler?.Invoke(ex);
                }
                return null;
            }
        }

        #endregion

        #region Accounts

        /// <summary>
        /// Offers the usable accounts (and, for a new message, basic mail) that the message does
        /// not offer yet. The portal details (name, icon, settings) of each added account are
        /// fetched in the background; the returned tasks end when they are in, and never fail.
        /// </summary>
        private static List<Task> LoadUserActivations(SecureMessageViewModel message, bool includeBasic)
        {
            var tasks = new List<Task>();
            if (includeBasic && !message.UserActivations.Contains(PenInformation.BasicNonSecure))
            {
                message.UserActivations.Insert(0, PenInformation.BasicNonSecure);
            }
            foreach (var binding in SecureAccountBinding.Available)
            {
                if (message.UserActivations.Any(p => IsPenOf(p, binding)))
                {
                    continue;
                }
                var pen = CreatePen(binding);
                message.UserActivations.Add(pen);
                tasks.Add(LoadPortalInfo(pen, binding, message.Token));
            }
            return tasks;
        }

        private static async Task LoadPortalInfo(PenInformation pen, SecureAccountBinding binding, CancellationToken token)
        {
            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                if (session == null)
                {
                    return;
                }
                var client = await session.GetClient(true, false);
                await PortalInformationRetriever.RetrievePortalInfo(pen, client, binding, session, token);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Can't load portal details of {binding.PortalUser}.");
            }
        }

        private static PenInformation CreatePen(SecureAccountBinding binding)
        {
            return new PenInformation
            {
                AccountEmailAddress = binding.PortalUser,
                PenGuid = binding.PortalGuid.ToString("D"),
                PortalUserServiceGuid = binding.PortalUserServiceGuid,
                ActivationGuid = binding.ActivationGuid,
                IsDefault = binding.IsDefault,
                Binding = binding
            };
        }

        /// <summary>
        /// The offered pen of the account, else a new one that is offered from now on (an account
        /// not usable for new messages, e.g. blocked), whose portal details are then fetched in
        /// the background.
        /// </summary>
        private static PenInformation PenFor(SecureMessageViewModel message, SecureAccountBinding binding)
        {
            var pen = message.UserActivations.FirstOrDefault(p => p.Binding == binding)
                      ?? message.UserActivations.FirstOrDefault(p => IsPenOf(p, binding));
            if (pen == null)
            {
                pen = CreatePen(binding);
                message.UserActivations.Add(pen);
                _ = LoadPortalInfo(pen, binding, message.Token);
            }
            else if (pen.Binding == null)
            {
                pen.Binding = binding;
            }
            return pen;
        }

        private static bool IsPenOf(PenInformation pen, SecureAccountBinding binding)
        {
            return !pen.IsBasic
                   && (pen.Binding == binding
                       || (string.Equals(pen.PenGuid, binding.PortalGuid.ToString("D"), StringComparison.OrdinalIgnoreCase)
                           && string.Equals(pen.AccountEmailAddress, binding.PortalUser, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The account a message names: its binding, its pen's binding, or the account of its pen
        /// (portal and user) or of its "X-Secure-Message-PortalId"/"-PortalUser" headers.
        /// </summary>
        private static SecureAccountBinding FindBinding(SecureMessageViewModel message)
        {
            if (message == null)
            {
                return null;
            }
            var binding = message.Binding as SecureAccountBinding ?? message.PenInfo?.Binding as SecureAccountBinding;
            if (binding != null)
            {
                return binding;
            }

            var penGuid = message.PenInfo?.PenGuid;
            var user = message.PenInfo?.AccountEmailAddress;
            if (message.XHeaders != null)
            {
                if (string.IsNullOrEmpty(penGuid))
                {
                    message.XHeaders.TryGetValue("X-Secure-Message-PortalId", out penGuid);
                }
                if (string.IsNullOrEmpty(user))
                {
                    message.XHeaders.TryGetValue("X-Secure-Message-PortalUser", out user);
                }
            }
            if (!Guid.TryParse(penGuid, out var portalGuid))
            {
                return null;
            }
            var candidates = SecureAccountBinding.All.Where(b => b.PortalGuid == portalGuid).ToList();
            return candidates.FirstOrDefault(b => string.Equals(b.PortalUser, user, StringComparison.OrdinalIgnoreCase))
                   ?? (string.IsNullOrEmpty(user) && candidates.Count == 1 ? candidates[0] : null);
        }

        /// <summary>
        /// The account of a legacy message key (portal and owner address), if there is one.
        /// </summary>
        private static SecureAccountBinding FromLegacyKey(CE2mItem e2mItem)
        {
            if (e2mItem?.e2K == null || !Guid.TryParse(e2mItem.e2K.penGuid, out var portalGuid))
            {
                return null;
            }
            return SecureAccountBinding.Get(portalGuid, e2mItem.ownerEmail);
        }

        private static Guid ParentGuidFromLegacyKey(CE2mItem e2mItem)
        {
            if (Guid.TryParse(e2mItem?.msgGUID, out var guid) || Guid.TryParse(e2mItem?.e2K?.mailGUID, out guid))
            {
                return guid;
            }
            return Guid.Empty;
        }

        #endregion
    }
}
