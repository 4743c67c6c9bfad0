/*
 * Holds the tracking details of one sent message for binding: delivery method, dates, message id,
 * status and a collection of action summaries. StatusEnum is the one stored status value. Status
 * is computed from it by UniversalConverter, and the two tooltip texts are looked up from
 * resources by switching on it. Setting StatusEnum raises a change for Status, and both tooltip
 * getters pass Status as their dependency.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using torvelia.Client.ToolbarUi.Resources;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// A container for tracking contact information.
    /// </summary>
    public class TrackingInformation : ViewModelBase
    {
        /// <summary>
        /// The delivery method of the organization.
        /// </summary>
        public string Method
        {
            get { return Get(() => Method); }
            set { Set(value, () => Method); }
        }

        /// <summary>
        /// The date the tracked item was sent.
        /// </summary>
        public DateTime DateCreated
        {
            // DateCreated is a non-nullable DateTime, unlike the archive, retention and expiry
            // dates below.
            get { return Get(() => DateCreated); }
            set { Set(value, () => DateCreated); }
        }

        /// <summary>
        /// <see cref="ArchiveDate"/> of the tracked item.
        /// </summary>
        public DateTime? ArchiveDate { get => Get<DateTime?>();
            // These expression-bodied properties call Set with only the value, while Method,
            // DateCreated and MessageId also pass a property expression; both forms store through
            // the base class.
            set => this.Set(value); }

        /// <summary>
        /// Retention and expiry dates are nullable, so null can stand for a date that was never
        /// given.
        /// </summary>
        public DateTime? RetentionDate { get => Get<DateTime?>();
            set => this.Set(value); }

        public DateTime? ExpiryDate { get => Get<DateTime?>();
            set => this.Set(value); }

        /// <summary>
        /// The message id.
        /// </summary>
        public string MessageId
        {
            get { return Get(() => MessageId); }
            set { Set(value, () => MessageId); }
        }

        /// <summary>
        /// The tracking status of the item.
        /// </summary>
        public string Status { get => UniversalConverter.ConvertToString( StatusEnum ); }

        /// <summary>
        /// Tooltip title intended for tracking status item
        /// </summary>
        public string TrackingStatusTooltipTitle
        {
            get
            {
                // Get is given a lambda that computes the title plus an array naming Status as its
                // dependency; no setter ever stores this value.
                return Get(() =>
                {
                    // Only Active, Expired and Recalled have keys of their own; Draft, None,
                    // Unknown and any unlisted value all resolve to the draft title key.
                    switch (StatusEnum)
                    {
                        case MessageStatusEnum.Active:
                            // Each key is prefixed with "*" before being passed to
                            // SecMsgResources.Instance.GetString.
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_ACTIVE.TITLE);
                        case MessageStatusEnum.Draft:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.TITLE);
                        case MessageStatusEnum.Expired:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_EXPIRED.TITLE);
                        case MessageStatusEnum.None:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.TITLE);
                        case MessageStatusEnum.Recalled:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_RECALLED.TITLE);
                        case MessageStatusEnum.Unknown:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.TITLE);
                        default:
                            // The default branch covers any value not named above, including a
                            // number cast to the enum that matches no member, so the getter still
                            // returns the draft text.
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.TITLE);
                    }
                }, new Expression<Func<object>>[] { () => Status });
            }
        }

        /// <summary>
        /// Tooltip body/content intended for tracking status item
        /// </summary>
        public string TrackingStatusTooltipBody
        {
            get
            {
                // Same shape as the title getter but with the CONTENT keys, so for any status the
                // title and body come from the same branch.
                return Get(() =>
                {
                    // The mapping matches the title: for example None gives the draft content,
                    // just as Draft does.
                    switch (StatusEnum)
                    {
                        case MessageStatusEnum.Active:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_ACTIVE.CONTENT);
                        case MessageStatusEnum.Draft:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.CONTENT);
                        case MessageStatusEnum.Expired:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_EXPIRED.CONTENT);
                        case MessageStatusEnum.None:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.CONTENT);
                        case MessageStatusEnum.Recalled:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_RECALLED.CONTENT);
                        case MessageStatusEnum.Unknown:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.CONTENT);
                        default:
                            return SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.CONTENT);
                    }
                }, new Expression<Func<object>>[] { () => Status });
            }
        }

        /// <summary>
        /// Flag to show or hide the tracking list.
        /// </summary>
        public bool ShowTracking { get => Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Tracking summaries.
        /// </summary>
        public ObservableCollection<TrackingActionSummary> Summaries { get; private set; }

        /// <summary>
        /// Tracking status of the item.
        /// </summary>
        public MessageStatusEnum StatusEnum { get => Get<MessageStatusEnum>();
            // Status has no setter, so assigning StatusEnum is the only way to change it.
            set
            {
                this.Set(value);
                // Status has no stored value of its own, so its change is raised here by hand
                // after Set has stored the new status; with this order, anything reading Status on
                // the event already gets the new StatusEnum converted.
                RaisePropertyChangedEvent(() => Status);
            } }


        /// <summary>
        /// Creates a new <see cref="TrackingInformation"/> instance.
        /// </summary>
        public TrackingInformation()
        {
            // Summaries has a private setter and is created once here, so callers add to this same
            // collection rather than replace it, and views bound to it see the additions through
            // ObservableCollection.
            Summaries = new ObservableCollection<TrackingActionSummary>();
        }
    }
}
