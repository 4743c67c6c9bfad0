/*
 * Builds the tracking and policy state of a secure message view model from server data.
 * PopulateTrackingInfo clears the message's tracking summaries and copies the details into a list.
 * It may add RETRIEVED and OPENED entries for the current user, then builds one summary per
 * tracking type from GetListOfTrackingTypes through BuildTrackingDetails. It then marks each
 * recipient's flags through UpdateTrackingSummary. ArrangeParticipants sorts participants by
 * recipient type, FindMessageSummary locates a message across the bound accounts, and
 * UpdateMailOptions copies the server's message options onto the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.SecureMessaging.API.DTO;
using SecMsg.ClientLib.Extensions;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages {

public partial class MessageRetriever {

    private void PopulateTrackingInfo(SecureMessageViewModel message, IEnumerable<TrackingDetail> details) {
        message.TrackingInfo.Summaries.Clear();
        message.TrackingState = SecureMessageModuleState.Loaded;
        message.TrackingInfo.ShowTracking = true;

        ProductTypeUtils.SetMessageTrackingInfoMethodBasedOnMessageProductType(message);
        // The details are copied into a list once so that entries for the current user can be
        // appended and the sequence enumerated several times.
        var detailsList = details.ToList();
        var userEmail = message.PenInfo.AccountEmailAddress;
        // The current user is matched with plain == on the account email, so a participant whose
        // address differs only in case is not found and no entries are added.
        var me = message.Participants.FirstOrDefault(p => p.EmailAddress == userEmail);
        if (me == null) {
            logger.Info("Can't find current user in participants.");
        } else if (message.Options.AllowTracking) {
            // Entries for the current user are added only when tracking is shared or the current
            // account is the sender.
            if (message.Options.ShareTracking || message.PenInfo.AccountEmailAddress == message.FromParticipant.EmailAddress) {
                // UserGuid may be null; then the guid comparisons below are false and only the
                // case-insensitive email match can find an existing entry.
                var myGuid = me?.UserGuid;
                var myEmail = me.EmailAddress;
                // A RETRIEVED entry is added only when the message is already retrieved and no
                // RETRIEVED record exists for this user by guid or email.
                if (message.IsRetrieved && !detailsList.Any(d => (d.ActorUserGuid == myGuid || d.ActorUserEmail.EqualsIgnoreCase(myEmail)) && d.TrackingType.EnumEquals(TrackingTypeEnum.RETRIEVED))) {
                    detailsList.Add(new TrackingDetail {
                        ActorUserEmail = myEmail,
                        ActorUserGuid = myGuid ?? Guid.Empty,
                        TrackingType = TrackingTypeEnum.RETRIEVED.ToString(),
                        Date = DateTime.Now
                    });
                }

                // An OPENED entry is added whenever none exists for this user, without checking
                // IsRetrieved, stamped with the local current time.
                if (!detailsList.Any(d => (d.ActorUserGuid == myGuid || d.ActorUserEmail.EqualsIgnoreCase(myEmail)) && d.TrackingType.EnumEquals(TrackingTypeEnum.OPENED))) {
                    detailsList.Add(new TrackingDetail {
                        ActorUserEmail = myEmail,
                        ActorUserGuid = myGuid ?? Guid.Empty,
                        TrackingType = TrackingTypeEnum.OPENED.ToString(),
                        Date = DateTime.Now
                    });
                }
            }
        }

        // Skip(1) drops the first participant, which ArrangeParticipants places first when its
        // RecipientType starts with "F". The query is lazy and is re-run by each later
        // enumeration.
        var recipients = message.Participants.Skip(1);
        // One summary is built per tracking type, in the order GetListOfTrackingTypes returns
        // them, and each is added to the view model.
        var list = (from trackingType in GetListOfTrackingTypes()
                    select BuildTrackingDetails(trackingType.title, trackingType.action, recipients, detailsList)).ToList();
        list.ForEach(message.TrackingInfo.Summaries.Add);

        // Added entries carry Guid.Empty when the user has no guid, so they fall in the Guid.Empty
        // group of this lookup.
        var lookup = detailsList.ToLookup(d => d.ActorUserGuid);
        foreach (var participant in recipients) {
            var p = participant;
            // A recipient with a guid gets only the details whose ActorUserGuid matches. One
            // without a guid gets the details whose email matches exactly, including case.
            var source = participant.UserGuid != null ? lookup[participant.UserGuid.Value] : detailsList.Where(d => d.ActorUserEmail == participant.EmailAddress);
            UpdateTrackingSummary(p, source);
        }
    }

    /// <summary>
    /// Returns five title/action pairs whose titles come from the resource variant for the default
    /// account's product type. A null default binding yields a null product type, which falls to
    /// the throwing arm. RETRIEVED has no pair, and the RETRIEVED resource title is paired with
    /// OPENED.
    /// </summary>
    private List<(string title, TrackingTypeEnum action)> GetListOfTrackingTypes() {

        var result = SecureAccountBinding.Default?.ServiceSettings.ProductType switch {
            ProductTypeEnum.SME => new List<(string, TrackingTypeEnum)> {
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_FORWARDED.EmailMessagePrivacy], TrackingTypeEnum.FORWARD),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_REPLIED.EmailMessagePrivacy], TrackingTypeEnum.REPLIED),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_RETRIEVED.EmailMessagePrivacy], TrackingTypeEnum.OPENED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessagePrinted.EmailMessagePrivacy], TrackingTypeEnum.PRINTED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessageDeleted.EmailMessagePrivacy], TrackingTypeEnum.DELETED)
            },
            ProductTypeEnum.ESS or ProductTypeEnum.FMO => new List<(string, TrackingTypeEnum)> {
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_FORWARDED.SecureFileSharing], TrackingTypeEnum.FORWARD),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_REPLIED.SecureFileSharing], TrackingTypeEnum.REPLIED),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_RETRIEVED.SecureFileSharing], TrackingTypeEnum.OPENED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessagePrinted.SecureFileSharing], TrackingTypeEnum.PRINTED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessageDeleted.SecureFileSharing], TrackingTypeEnum.DELETED)
            },
            ProductTypeEnum.SLF => new List<(string, TrackingTypeEnum)> {
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_FORWARDED.SecureLargeFile], TrackingTypeEnum.FORWARD),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_REPLIED.SecureLargeFile], TrackingTypeEnum.REPLIED),
                (SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SECURE_MESSAGE_RETRIEVED.SecureLargeFile], TrackingTypeEnum.OPENED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessagePrinted.SecureLargeFile], TrackingTypeEnum.PRINTED),
                (SecMsgResources.Instance[SecMsgAddinResourceKey.Message.SecureMessageDeleted.SecureLargeFile], TrackingTypeEnum.DELETED)
            },
            _ => throw new ArgumentOutOfRangeException(nameof(ProductTypeEnum))
        };

        return result;
    }
    /// <summary>
    /// Sorts participants by the first letter of RecipientType: "F" gives 0, "T" gives 1, "C" gives
    /// 2, anything else gives 3. The LINQ orderby is stable, so ties keep their previous order; for
    /// example C, F, T, C becomes F, T, C, C.
    /// </summary>
    private static void ArrangeParticipants(SecureMessageViewModel message) {
        // The query is materialised with ToArray before Clear, because it reads the same
        // collection that is about to be emptied.
        var array = (from p in message.Participants
                     orderby p.RecipientType.StartsWith("F")
                         ? 0
                         : p.RecipientType.StartsWith("T") ? 1 :
                         p.RecipientType.StartsWith("C") ? 2 : 3
                     select p).ToArray();
        message.Participants.Clear();
        foreach (var participant in array) {
            message.Participants.Add(participant);
        }

        // Listeners are notified once, after the collection is rebuilt.
        message.ParticipantsChanged();
    }

    /// <summary>
    /// Details are applied in sequence, so when one type appears more than once the last detail's
    /// date and tooltips win.
    /// </summary>
    private void UpdateTrackingSummary(PelleMexParticipant participant, IEnumerable<TrackingDetail> details) {
        foreach (var detail in details) {
            TrackingTypeEnum trackingType;
            // Strings that do not parse to the enum are logged and skipped; parsed values with no
            // case below are ignored.
            if (!EnumConverter.EnumTryParse(detail.TrackingType, out trackingType)) {
                logger.Warn("Unrecognized TrackingType: {0}.", detail.TrackingType);
                continue;
            }

            switch (trackingType) {
                case TrackingTypeEnum.RETRIEVED:
                    participant.IsRetrieved = true;
                    participant.ReceivedAt = detail.Date;
                    // Each action gets two tooltip strings from the same data, differing only in
                    // the boolean argument to FormatTooltip.
                    participant.RetrievedTooltip = FormatTooltip(TooltipAction.RETRIEVED, false, detail.ActorUserEmail, detail.Date);
                    participant.RetrievedTooltipTitle = FormatTooltip(TooltipAction.RETRIEVED, true, detail.ActorUserEmail, detail.Date);
                    break;
                case TrackingTypeEnum.OPENED:
                    participant.IsOpened = true;
                    participant.OpenedAt = detail.Date;
                    participant.OpenedTooltip = FormatTooltip(TooltipAction.REVIEWED, false, detail.ActorUserEmail, detail.Date);
                    participant.OpenedTooltipTitle = FormatTooltip(TooltipAction.REVIEWED, true, detail.ActorUserEmail, detail.Date);
                    break;
                case TrackingTypeEnum.REPLIED:
                    participant.IsReplied = true;
                    participant.RepliedAt = detail.Date;
                    participant.RepliedTooltip = FormatTooltip(TooltipAction.REPLIED, false, detail.ActorUserEmail, detail.Date);
                    participant.RepliedTooltipTitle = FormatTooltip(TooltipAction.REPLIED, true, detail.ActorUserEmail, detail.Date);
                    break;
                case TrackingTypeEnum.PRINTED:
                    participant.IsPrinted = true;
                    participant.PrintedAt = detail.Date;
                    participant.PrintedTooltip = FormatTooltip(TooltipAction.PRINTED, false, detail.ActorUserEmail, detail.Date);
                    participant.PrintedTooltipTitle = FormatTooltip(TooltipAction.PRINTED, true, detail.ActorUserEmail, detail.Date);
                    break;
                case TrackingTypeEnum.DELETED:
                    participant.IsDeleted = true;
                    participant.DeletedAt = detail.Date;
                    participant.DeletedTooltip = FormatTooltip(TooltipAction.DELETED, false, detail.ActorUserEmail, detail.Date);
                    participant.DeletedTooltipTitle = FormatTooltip(TooltipAction.DELETED, true, detail.ActorUserEmail, detail.Date);
                    break;
                case TrackingTypeEnum.FORWARD:
                    participant.IsForwarded = true;
                    participant.ForwardedAt = detail.Date;
                    participant.ForwardedTooltip = FormatTooltip(TooltipAction.FORWARD, false, detail.ActorUserEmail, detail.Date);
                    participant.ForwardedTooltipTitle = FormatTooltip(TooltipAction.FORWARD, true, detail.ActorUserEmail, detail.Date);
                    break;
            }
        }
    }

    /// <summary>
    /// A blank or whitespace email searches every bound account; otherwise only the accounts
    /// associated with that address are searched.
    /// </summary>
    public static async Task<Tuple<MessageSummary, SecureAccountBinding>> FindMessageSummary(Guid messageGuid, Guid? portalGuid, string emailAddress) {
        var accounts = string.IsNullOrWhiteSpace(emailAddress)
            ? SecureAccountBindingManager.Default.Accounts.ToArray()
            : SecureAccountBindingManager.Default.GetAssociatedAccounts(emailAddress).ToArray();

        var (item, accountBinding) = await SecureMessageAccountExplorer.FindMessageSummary(messageGuid, portalGuid, accounts);

        // When no account holds the message, the exception text lists the key of every account
        // that was searched.
        if (item == null) {
            throw new ArgumentException($"Unable to locate secure message with GUID {messageGuid} for accounts {string.Join(", ", accounts.Select(a => a.GetKey()))}.");
        }

        return new Tuple<MessageSummary, SecureAccountBinding>(item, accountBinding);
    }

    /// <summary>
    /// Builds one summary row per participant for a single action: the first matching detail by
    /// exact email gives the local time and true. No match gives default(DateTime) and false. For
    /// example, with participants A and B and one OPENED detail for A, the OPENED summary holds A
    /// with its time and true, and B with DateTime.MinValue and false.
    /// </summary>
    private TrackingActionSummary BuildTrackingDetails(string title, TrackingTypeEnum action, IEnumerable<PelleMexParticipant> participants, IEnumerable<TrackingDetail> details) {
        // The lookup keys on ActorUserEmail with the default string comparer, so an email that
        // differs in case does not match a participant.
        var relevantDetails = (from d in details
                               where d.TrackingType.EnumEquals(action)
                               select d).ToLookup(d => d.ActorUserEmail);

        var list = participants.Select(p => new {
            p,
            rd = relevantDetails[p.EmailAddress].FirstOrDefault()
        }).Select(a => new TrackingActionSummaryItem(a.p.DisplayName, a.rd?.Date.ToLocalTime() ?? default(DateTime),
                a.rd != null
            )
        );

        var result = new TrackingActionSummary(title, list);
        return result;
    }

    /// <summary>
    /// A null response, or a response without MessageOptions, marks the policies as Failed. In the
    /// second case the subject is still updated but no option is changed.
    /// </summary>
    private static void UpdateMailOptions(SecureMessageViewModel message, GetMessageResponse msgResponse) {
        var options = message.Options;
        if (msgResponse != null) {
            var summary = msgResponse.MessageOptions;
            message.Subject = msgResponse.Subject;
            if (summary == null) {
                message.SecurePoliciesState = SecureMessageModuleState.Failed;
                return;
            }

            options.AllowForward = summary.AllowForward;
            options.AllowReply = summary.AllowReply;
            options.AllowTracking = summary.AllowTracking;
            options.ShareTracking = summary.ShareTracking;
            // Expiry fields are written only when the response has a date, so a message without
            // one keeps whatever expiry values the options already held.
            if (msgResponse.ExpiryDate.HasValue) {
                options.ExpiryDate = msgResponse.ExpiryDate;
                options.IsExpirySet = true;
                // Shows the date as for example "Mar 05 2025", then the localized "in" word and
                // the time remaining from now, in parentheses.
                options.ExpiryDateString = $"{options.ExpiryDate:MMM dd yyyy} ({SecMsgResources.Instance[SecMsgResourceKey.Date.FUTURE.IN]} {DateTime.Now.GetDifference(options.ExpiryDate.Value)})";
            }

            // "Disabled" or null clears both flags. "AccountPassword" sets IsConfidential without
            // touching IsFYEO, and any other value sets IsFYEO without touching IsConfidential.
            if (summary.FYEOType == "Disabled" || summary.FYEOType == null) {
                options.IsConfidential = false;
                options.IsFYEO = false;
                options.ForYourEyesOnlyType = EForYourEyesOnlyType.disabled.ToString();
            } else if (summary.FYEOType == "AccountPassword") {
                options.IsConfidential = true;
                options.ForYourEyesOnlyType = EForYourEyesOnlyType.penPass.ToString();
            } else {
                options.IsFYEO = true;
                options.ForYourEyesOnlyType = EForYourEyesOnlyType.uniquePass.ToString();
            }

            // Loaded is set only after every option has been copied.
            message.SecurePoliciesState = SecureMessageModuleState.Loaded;
        } else {
            message.SecurePoliciesState = SecureMessageModuleState.Failed;
        }
    }
}
}
