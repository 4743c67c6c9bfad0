/*
 * Keeps one participant of a secure message and the tracked actions on it. Each property is stored
 * under its own name through the ViewModelBase Get and Set forms. A setter raises a change
 * notification only when the value differs from the stored one. Six actions (retrieved, opened,
 * replied, printed, deleted and forwarded) each have a flag, a time, and a tooltip with a title.
 */
using System;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// A sender or recipient of a secure message, with what the tracking says each did with it.
    /// RecipientType is "FR:" for the sender, else the recipient kind ("TO:", "CC:", "BCC:").
    /// </summary>
    public class PelleMexParticipant : ViewModelBase
    {
        /// <summary>
        /// Get(null) gives null until the first Set; the stored value is keyed by the calling
        /// property's name.
        /// </summary>
        public string Name { get => Get<string>(null); set => Set(value); }
        public string EmailAddress { get => Get<string>(null); set => Set(value); }
        public string DisplayName => string.IsNullOrEmpty(Name) ? EmailAddress : Name;
        public string RecipientType { get => Get<string>(null); set => Set(value); }
        /// <summary>
        /// Stays null until a value is set.
        /// </summary>
        public Guid? UserGuid { get => Get<Guid?>(null); set => Set(value); }
        /// <summary>
        /// Reads false until set, like each action flag below.
        /// </summary>
        public bool IsTracked { get => Get(false); set => Set(value); }

        /// <summary>
        /// Each action group below follows this shape: flag false and time, tooltip and title null
        /// until set.
        /// </summary>
        public bool IsRetrieved { get => Get(false); set => Set(value); }
        public DateTime? ReceivedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string RetrievedTooltip { get => Get<string>(null); set => Set(value); }
        public string RetrievedTooltipTitle { get => Get<string>(null); set => Set(value); }

        public bool IsOpened { get => Get(false); set => Set(value); }
        public DateTime? OpenedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string OpenedTooltip { get => Get<string>(null); set => Set(value); }
        public string OpenedTooltipTitle { get => Get<string>(null); set => Set(value); }

        public bool IsReplied { get => Get(false); set => Set(value); }
        public DateTime? RepliedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string RepliedTooltip { get => Get<string>(null); set => Set(value); }
        public string RepliedTooltipTitle { get => Get<string>(null); set => Set(value); }

        public bool IsPrinted { get => Get(false); set => Set(value); }
        public DateTime? PrintedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string PrintedTooltip { get => Get<string>(null); set => Set(value); }
        public string PrintedTooltipTitle { get => Get<string>(null); set => Set(value); }

        public bool IsDeleted { get => Get(false); set => Set(value); }
        public DateTime? DeletedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string DeletedTooltip { get => Get<string>(null); set => Set(value); }
        public string DeletedTooltipTitle { get => Get<string>(null); set => Set(value); }

        public bool IsForwarded { get => Get(false); set => Set(value); }
        public DateTime? ForwardedAt { get => Get<DateTime?>(null); set => Set(value); }
        public string ForwardedTooltip { get => Get<string>(null); set => Set(value); }
        public string ForwardedTooltipTitle { get => Get<string>(null); set => Set(value); }
    }
}
