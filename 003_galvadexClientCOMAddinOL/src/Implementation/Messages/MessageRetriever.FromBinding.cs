/*
 * Fetches secure message data from the messaging REST service and fills the Outlook message view
 * model with it. GetMessageFromBindingAsync loads one message, either with a password header or
 * normally with caching, expiry flagging and error checks.
 * GetMessageSummaryFromMirovikBindingsAsync tries the account bindings of a portal in turn until
 * one search returns a summary for the message guid. PopulateEsigsAsync and PopulateFoldersAsync
 * each resume the Outlook transaction and refresh participants on recalled messages. Each then
 * either fills its section on the UI thread or marks that section Disabled when the service
 * settings do not enable it. The class-level client, sigUpdater and logger fields are shared
 * across these methods.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using System.Threading;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Microsoft.ApplicationInsights;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Threading.Tasks;
using SecureMessaging.Messaging.API.ServiceModel;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    //Get data from the RESTful service into a message model
    public partial class MessageRetriever
    {
        /// <summary>
        /// Each member's number is set explicitly, so reordering the members does not change the
        /// value of any name.
        /// </summary>
        internal enum TooltipAction
        {
            REVIEWED = 0,
            RETRIEVED = 1,
            REPLIED = 2,
            FORWARD = 3,
            PRINTED = 4,
            DELETED = 5,
            RECALLED = 6,
            DISABLEDTRACKING = 7,
            NOSHARETRACKING = 8,
        }

        /// <summary>
        /// Fetches the signature data for every e-signature attachment, then fills the message's
        /// e-signature section with those results and the service's web app link.
        /// </summary>
        private async System.Threading.Tasks.Task PopulateEsigsAsync(SecureMessagingTransaction<OutlookTransaction> transaction, IEnumerable<AttachmentSummary> esigs,
            SecureMessageViewModel message, SecureMessagingClientResult<GetServiceSettingsResponse> settings, GetMessageResponse gmr, CancellationToken token)
        {
            OutlookTransaction.Continue(transaction);

            // A recalled message raises a participants change before its section is filled or
            // disabled.
            if (message.IsRecalled)
            {
                message.ParticipantsChanged();
            }

            // The section is filled only when there is an attachment list and the settings report
            // e-signatures as enabled. A null settings result, a missing ESignatures block or
            // Enabled false or null all lead to the Disabled state instead.
            if (esigs != null
                && settings != null
                && settings?.Response?.ESignatures != null
                && settings?.Response?.ESignatures.Enabled == true)
            {
                // Select is lazy, so WhenAll enumerates it and starts one UpdateSignatures request
                // per attachment. All of them then run concurrently under the same token.
                var signatureResponseTasks = esigs.Select(a => sigUpdater.UpdateSignatures(client, a.Guid, token));
                SecureMessagingClientResult<GetSignaturesResponse>[] signatureResponses =
                    await System.Threading.Tasks.Task.WhenAll(signatureResponseTasks);
                // WhenAll returns its results in input order, so Zip pairs result i with
                // attachment i. For example, attachments A and B give (A.Guid, result A) and
                // (B.Guid, result B).
                var uuidDocPairs = signatureResponses.Zip(esigs, (r, e) => Tuple.Create(e.Guid, r)).ToArray();
                string serviceUrl = settings?.Response?.WebAppLink;

                // The view model is changed only on the UI thread, and this method does not finish
                // until that update has run.
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    PopulateEsigDocuments(message, gmr, uuidDocPairs.Select((t1) => Tuple.Create(t1.Item1, t1.Item2.Response)).ToArray(), serviceUrl);
                });
            }
            else
            {
                message.EsigDocumentsState = SecureMessageModuleState.Disabled;
            }
        }

        private async Task PopulateFoldersAsync(SecureMessagingTransaction<OutlookTransaction> transaction, IEnumerable<AttachmentSummary> folders,
            SecureMessageViewModel message, SecureMessagingClientResult<GetServiceSettingsResponse> settings, GetMessageResponse gmr)
        {
            OutlookTransaction.Continue(transaction);

            if (message.IsRecalled)
            {
                message.ParticipantsChanged();
            }

            // Folders are shown only when there is a folder list and EnableAttachFolder.Enabled is
            // true. Any null on that path disables the section.
            if (folders != null
                && settings != null
                && settings?.Response?.EnableAttachFolder?.Enabled == true)
            {
                string serviceUrl = settings?.Response?.WebAppLink;

                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    PopulateFolders(message, gmr, serviceUrl);
                });
            }
            else
            {
                message.FoldersState = SecureMessageModuleState.Disabled;
            }
        }

        /// <summary>
        /// Finds which account binding can see a message and returns its summary together with that
        /// binding. With both a portal guid and an email address, only the exact binding is tried.
        /// With only a portal guid, every binding of that portal is tried in order. Without a
        /// portal guid, nothing is searched and (null, null) comes back.
        /// </summary>
        private async Task<System.Tuple<MessageSummary, SecureAccountBinding>> GetMessageSummaryFromMirovikBindingsAsync(System.Guid? portalGuid, string emailAddress, System.Guid messageGuid)
        {
            MessageSummary messageSummary = null;
            SecureAccountBinding foundAccountBinding = null;

            var bindingsForPortalGuid = new List<SecureAccountBinding>();

            if (portalGuid.HasValue && emailAddress != null)
            {
                var accountBinding = SecureAccountBinding.Get(portalGuid.Value, emailAddress);
                if (accountBinding != null)
                {
                    bindingsForPortalGuid.Add(accountBinding);
                    foundAccountBinding = accountBinding;
                }
            }
            else if (portalGuid.HasValue &&
                     !bindingsForPortalGuid.Any())
            {
                bindingsForPortalGuid.AddRange(
                    SecureAccountBinding.All.Where(
                        b => b.PortalGuid == portalGuid.Value));
            }

            foreach (var b in bindingsForPortalGuid)
            {
                // Each binding has its own session, so every candidate binding searches with its
                // own client.
                SecureMessagingClient client = await
                    AddinModule.CurrentInstance.Sessions.
                        GetSessionFromBinding(b).
                        GetClient(true, false);

                try
                {
                    // The search is filtered to the one message guid and bypasses the cache, so at
                    // most the first result is used.
                    SecureMessagingClientResult<SearchMessagesPagedResponse>
                        result = await client.ExecuteTaskAsync<SearchMessagesPagedResponse>(
                                new SearchMessages
                                {
                                   Filter = new SearchMessagesFilter
                                   {
                                       MessageGuids = new List<Guid> { messageGuid }
                                   }
                                },
                                RestSharp.Method.GET,
                                CancellationToken.None,
                                true /* we need the freshest possible data til one fx will be moved to memory during Outlook session */,
                                null,
                                true,
                                false,
                                false,
                                false,
                                false);

                    messageSummary =
                        result
                        ?.Response?.Results?.FirstOrDefault();
                }
                catch (Exception ex) /* catch all exception around the whole Task, so we avoid a rethrow with an invalid stack trace of the inner exception */
                {
                    // A failing binding is logged at Info level and skipped. The loop then goes on
                    // to the next candidate instead of ending the lookup.
                    logger.Info(ex, string.Format("Skipping binding {0}|{1}.", b.PortalGuid, b.PortalUser));
                }

                // The first binding that yields a summary wins, and any later bindings are not
                // queried.
                if (messageSummary != null)
                {
                    return Tuple.Create(messageSummary, b);
                }
            }

            // When nothing was found, the summary is null. The binding is still returned in the
            // exact-match case, so the caller knows which account was tried.
            return Tuple.Create((MessageSummary)null, foundAccountBinding);
        }

        /// <summary>
        /// Loads a full message for the given guid. With a password, it sends a fresh request with
        /// the password header and returns the result unchecked. Without one, it honours
        /// bypassCache, trims the cache, throws on API errors other than 79, and sets the expired
        /// flag.
        /// </summary>
        public async Task<SecMsg.ClientLib.SecureMessagingClientResult<GetMessageResponse>> GetMessageFromBindingAsync(
            SecureAccountBinding b, System.Guid msgGuid, SecureMessageViewModel message, string password = null, bool bypassCache = true, CancellationToken token = default(System.Threading.CancellationToken))
        {
            // Cancellation is checked before any request is sent.
            token.ThrowIfCancellationRequested();

            try
            {
                SecMsg.ClientLib.SecureMessagingClientResult<GetMessageResponse> result = null;

                if (password != null)
                {
                    // The password is sent as UTF-8 bytes in Base64 in the x-sm-password header.
                    // For example, "ab" becomes bytes 0x61 0x62 and then "YWI=".
                    result = await client.ExecuteTaskAsync<GetMessageResponse>(new GetMessage { MessageGuid = msgGuid }
                                                                               , RestSharp.Method.GET
                                                                               , token
                                                                               , true
                                                                               , new Tuple<string, string>[] { Tuple.Create("x-sm-password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password))) }
                                                                               , false
                                                                               , false
                                                                               , false
                                                                               , false
                                                                               , false);
                }
                else
                {
                    var sw = new Stopwatch();
                    sw.Restart();
                    result = await client.ExecuteTaskAsync<GetMessageResponse>(new GetMessage { MessageGuid = msgGuid }
                                                                               , RestSharp.Method.GET
                                                                               , token
                                                                               , bypassCache
                                                                               , null
                                                                               , true
                                                                               , true
                                                                               , true
                                                                               , false
                                                                               , false);

                    // A missing FYEOType counts as an empty string, which does not start with
                    // "Disabled". So only messages whose FYEOType starts with "Disabled" stay in
                    // the client cache.
                    if (!(result?.Response?.MessageOptions?.FYEOType ?? "").StartsWith("Disabled"))
                    {
                        client.RemoveFromCache(new GetMessage { MessageGuid = msgGuid });
                    }
                    sw.Stop();
                    logger.Info("GetMessage returned in {0} ms.", sw.ElapsedMilliseconds);

                    // API errors are ignored in the call, so a locked, recalled or unknown message
                    // comes back with its ResponseStatus set (a locked one with its summary); it
                    // goes on to the error handlers. A deleted message (79) is rendered by UpdateBody.
                    if (!string.IsNullOrEmpty(result?.Response?.ResponseStatus?.ErrorCode) && result.Response.ResponseStatus.ErrorCode != "79")
                        throw new SecureMessagingServicesException(result.Response.ResponseStatus, result.Response);

                    // The expiry date is turned into local time and compared with the local clock.
                    // A message without an expiry date is never marked expired here.
                    MessageSummary ems = result?.Response;
                    DateTime? localDateTime = ems?.ExpiryDate?.ToLocalTime();
                    message.IsExpired = (localDateTime != null && localDateTime.Value < DateTime.Now);
                    if (message.IsExpired)
                        message.TrackingInfo.StatusEnum = MessageStatusEnum.Expired;
                }

                return result;
            }
            catch (SecMsg.ClientLib.SecureMessagingServicesException)
            {
                // Only service exceptions are caught, and they are rethrown with their original
                // stack trace.
                throw;
            }
        }
    }
}
