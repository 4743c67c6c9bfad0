/*
 * Holds the per-message security options for the mail toolbar as bindable properties, stored
 * through the ViewModelBase Get and Set helpers. IsFYEO and IsConfidential both write the shared
 * ForYourEyesOnlyType string, so its value depends on which of the two was set last. The
 * constructor registers a reaction on IsExpirySet that supplies an expiry date when none exists.
 * Each tooltip property builds a resource key from TooltipBaseKey, which picks a prefix from
 * IsCompose and IsGuest. It then adds the option name and an ON or OFF suffix, and reads the text
 * from SecMsgResources.
 */
using System;
using System.Linq.Expressions;
using System.Resources;
using System.Windows;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using Newtonsoft.Json;

namespace torvelia.Client.ToolbarUi
{
    public class MailOptions : ViewModelBase
    {
        /// <summary>
        /// IsCompose and IsGuest are passed with every tooltip Get below, because both feed
        /// TooltipBaseKey.
        /// </summary>
        public bool IsCompose
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsGuest
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsValid
        {
            get { return Get(false); }
            set { Set(value); }
        }
        
        /// <summary>
        /// AllowReply and AllowForward get true as their Get argument, unlike the other Allow flags
        /// here. Their tooltips treat false as the ON state of a freeze.
        /// </summary>
        [TriggersSave]
        public bool AllowReply
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool AllowMessageRecall
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool AllowReplyAll
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Turning IsFYEO on sets the type to "uniquePass". Turning it off resets the type to
        /// "disabled" only when IsConfidential is also off; otherwise the type is left as it was.
        /// Example: setting IsConfidential true and then IsFYEO true gives "uniquePass", while the
        /// reverse order gives "penPass".
        /// </summary>
        public bool IsFYEO
        {
            get { return Get(false); }
            set
            {
                Set(value);
                if (value)
                    this.ForYourEyesOnlyType = "uniquePass";
                else
                {
                    if (!this.IsConfidential)
                        this.ForYourEyesOnlyType = "disabled";
                }
            }
        }

        public string FYEOUniquePassword
        {
            get { return Get<string>(() => this.FYEOUniquePassword); }
            set { Set<string>(value, () => this.FYEOUniquePassword); }
        }

       /// <summary>
       /// JsonIgnore keeps this password out of Json.NET serialization. As a plain auto-property it
       /// does not go through Set like its neighbours.
       /// </summary>
       [JsonIgnore]
        public string FyeoUnlockPassword { get; set; }

        public FyeoStatus FYEOStatus
        {
            get { return Get<FyeoStatus>(() => this.FYEOStatus, FyeoStatus.NotRequired); }
            set { Set<object>(value, () => this.FYEOStatus); }
        }

        /// <summary>
        /// Mirrors IsFYEO: turning it on sets "penPass". Turning it off resets to "disabled" only
        /// if IsFYEO is also off.
        /// </summary>
        public bool IsConfidential
        {
            get { return Get<bool>(() => this.IsConfidential, false); }
            set
            {
                Set<object>(value, () => this.IsConfidential);
                if (value)
                    this.ForYourEyesOnlyType = "penPass";
                else
                {
                    if (!this.IsFYEO)
                        this.ForYourEyesOnlyType = "disabled";
                }
            }
        }

        [TriggersSave]
        public bool AllowForward
        {
            get { return Get(true); }
            set { Set(value); }
        }

        [TriggersSave]
        public bool AllowTracking
        {
            get { return this.Get(true); }
            set { this.Set(value, () => this.AllowTracking); }
        }

        [TriggersSave]
        public bool ShareTracking
        {
            get { return this.Get(() => this.ShareTracking, false); }
            set { this.Set(value, () => this.ShareTracking); }
        }

        /// <summary>
        /// Written by the IsFYEO and IsConfidential setters with "uniquePass", "penPass" or
        /// "disabled", and it can also be assigned directly.
        /// </summary>
        [TriggersSave]
        public string ForYourEyesOnlyType
        {
            get { return Get<string>(() => this.ForYourEyesOnlyType); }
            set { Set(value); }
        }

        public bool ValidatedViaSSI
        {
            get { return Get(()=>this.ValidatedViaSSI, false); }
            set { Set(value, () => this.ValidatedViaSSI); }
        }

        public bool ValidatedViaDomain
        {
            get { return Get(()=>this.ValidatedViaDomain, false); }
            set { Set(value, () => this.ValidatedViaDomain); }
        }

        public bool CanUserSetExpiry
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Starts null, and the IsExpirySet reaction in the constructor fills it in.
        /// </summary>
        [TriggersSave]
        public DateTime? ExpiryDate
        {
            get { return Get<DateTime?>(null); }
            set { Set(value); }
        }

        /// <summary>
        /// Nothing in this class derives this string from ExpiryDate, so each one has to be set on
        /// its own.
        /// </summary>
        public string ExpiryDateString
        {
            get { return Get<string>(null); }
            set { Set(value); }
        }

        public bool IsExpirySet
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// The parameterless form passes true, so options built without arguments start with
        /// IsValid on.
        /// </summary>
        public MailOptions() : this(true) { }
        public MailOptions(bool isValid)
        {
            // The unlock password starts empty rather than null.
            this.FyeoUnlockPassword = String.Empty;
            this.IsValid = isValid;
            // The callback reads only ExpiryDate and never the new IsExpirySet value. Whenever it
            // runs with no date, it picks one, and an existing date is kept untouched.
            React(() => this.IsExpirySet, () =>
            {
                // Example: at 09:40 on any day, AddDays(30) moves 30 days ahead, Date drops the
                // time to midnight, and AddHours(17) gives 17:00 local time on that day. The time
                // of day of Now never affects the result.
                if (!this.ExpiryDate.HasValue)
                    this.ExpiryDate = DateTime.Now.AddDays(30).Date.AddHours(17);
            });
        }

        /// <summary>
        /// The key reads exactly IsGuest, IsCompose and IsConfidential, which are the three passed
        /// after the builder lambda. Example: a read view with IsConfidential off looks up
        /// "*Pellemex.Tooltips.READ_OPTIONS.CONFIDENTIAL.OFF_TITLE".
        /// </summary>
        public string IsConfidentialTooltipHeader
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(String.Format("{0}.CONFIDENTIAL.{1}", this.TooltipBaseKey, this.IsConfidential ? "ON_TITLE" : "OFF_TITLE")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.IsConfidential);
            }
        }

        public string IsConfidentialTooltipBody
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.CONFIDENTIAL.{1}", this.TooltipBaseKey, this.IsConfidential ? "ON_BODY" : "OFF_BODY")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.IsConfidential);
            }
        }

        /// <summary>
        /// Same pattern as the confidential tooltips, with FYEO in the key and IsFYEO as the
        /// deciding flag.
        /// </summary>
        public string IsFyeoTooltipHeader
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.FYEO.{1}", this.TooltipBaseKey, this.IsFYEO ? "ON_TITLE" : "OFF_TITLE")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.IsFYEO);
            }
        }

        public string IsFyeoTooltipBody
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.FYEO.{1}", this.TooltipBaseKey, this.IsFYEO ? "ON_BODY" : "OFF_BODY")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.IsFYEO);
            }
        }

        /// <summary>
        /// The ON/OFF choice is inverted here, so the FORWARD_FREEZE texts are ON when AllowForward
        /// is false. Example: with AllowForward at its true default in a non-guest compose view,
        /// the key is "*Pellemex.Tooltips.COMPOSE_OPTIONS.FORWARD_FREEZE.OFF_TITLE".
        /// </summary>
        public string AllowForwardTooltipHeader
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.FORWARD_FREEZE.{1}", this.TooltipBaseKey, !this.AllowForward ? "ON_TITLE" : "OFF_TITLE")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowForward);
            }
        }

        public string AllowForwardTooltipBody
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.FORWARD_FREEZE.{1}", this.TooltipBaseKey, !this.AllowForward ? "ON_BODY" : "OFF_BODY")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowForward);
            }
        }

        /// <summary>
        /// The same inversion applies to REPLY_FREEZE: AllowReply false selects ON_TITLE and
        /// ON_BODY.
        /// </summary>
        public string AllowReplyTooltipHeader
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.REPLY_FREEZE.{1}", this.TooltipBaseKey, !this.AllowReply ? "ON_TITLE" : "OFF_TITLE")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowReply);
            }
        }

        public string AllowReplyTooltipBody
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString(string.Format("{0}.REPLY_FREEZE.{1}", this.TooltipBaseKey, !this.AllowReply ? "ON_BODY" : "OFF_BODY")),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowReply);
            }
        }

        /// <summary>
        /// Tracking keys are not inverted, so AllowTracking true selects ON. The interpolated
        /// string yields the same key shape as the String.Format forms above.
        /// </summary>
        public string AllowTrackingTooltipHeader
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString($"{this.TooltipBaseKey}.TRACKING.{(this.AllowTracking ? "ON_TITLE" : "OFF_TITLE")}"),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowTracking);
            }
        }

        public string AllowTrackingTooltipBody
        {
            get
            {
                return Get(
                    () => SecMsgResources.Instance.GetString($"{this.TooltipBaseKey}.TRACKING.{(this.AllowTracking ? "ON_BODY" : "OFF_BODY")}"),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.AllowTracking);
            }
        }

        /// <summary>
        /// SHARED_TRACKING follows ShareTracking directly. Since ShareTracking starts false, the
        /// OFF texts apply until it is switched on.
        /// </summary>
        public string ShareTrackingTooltipHeader
        {
            get
            {
                return this.Get(
                    () => SecMsgResources.Instance.GetString($"{this.TooltipBaseKey}.SHARED_TRACKING.{(this.ShareTracking ? "ON_TITLE" : "OFF_TITLE")}"),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.ShareTracking);
            }
        }

        public string ShareTrackingTooltipBody
        {
            get
            {
                return this.Get(
                    () => SecMsgResources.Instance.GetString($"{this.TooltipBaseKey}.SHARED_TRACKING.{(this.ShareTracking ? "ON_BODY" : "OFF_BODY")}"),
                    () => this.IsGuest,
                    () => this.IsCompose,
                    () => this.ShareTracking);
            }
        }

        /// <summary>
        /// Key prefix by view: compose and guest gives ".GUEST_COMPOSE_OPTIONS", compose only
        /// ".COMPOSE_OPTIONS", any read view ".READ_OPTIONS", since IsGuest is ignored when not
        /// composing. Example: a guest compose with IsConfidential on looks up
        /// "*Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.CONFIDENTIAL.ON_TITLE".
        /// </summary>
        private string TooltipBaseKey => "*Pellemex.Tooltips" + (this.IsCompose ? (this.IsGuest ? ".GUEST_COMPOSE_OPTIONS" : ".COMPOSE_OPTIONS") : ".READ_OPTIONS");
    }
}
