/*
 * Holds one pending compose action and an optional account binding in static fields. A Push call
 * sets them, and Pop reads them once and clears both. Push with a button ID only maps the ID to an
 * action and leaves the binding untouched; Push with an action also stores a binding when the
 * description parses as a binding key. The remaining methods translate between compose actions,
 * inspector actions and message types.
 */
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Legacy;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public static class ComposeActionRegistry
    {
        private static ComposeAction action = ComposeAction.None;
        private static SecureAccountBinding binding = null;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Consumes the pending state: after this call both the action and the binding are reset,
        /// so a second Pop yields None and a null binding.
        /// </summary>
        public static ComposeAction Pop(out SecureAccountBinding binding)
        {
            var action = ComposeActionRegistry.action;
            ComposeActionRegistry.action = ComposeAction.None;

            binding = ComposeActionRegistry.binding;
            ComposeActionRegistry.binding = null;

            return action;
        }

        /// <summary>
        /// Push a compose action using a buttonId, presumably of a ribbon button
        /// clicked prior to that compose action.
        /// </summary>
        public static ComposeAction Push(int buttonId, string description)
        {
            logger.Info(string.Format("Button ID: {0}, source description: {1}.", buttonId, description));
            // Overwrites any pending action; an unknown ID stores None.
            return action = ButtonIdToComposeAction(buttonId);
        }

        /// <summary>
        /// Given a button ID, get the corresponding compose action.
        /// </summary>
        public static ComposeAction ButtonIdToComposeAction(int buttonId)
        {
            ComposeAction action;
            // Example: button 355 gives ReplyAllSecure. Any ID outside the five listed values
            // gives None and is logged.
            switch (buttonId)
            {
                case 0: action = ComposeAction.NewSecure; break;
                case 1757: action = ComposeAction.New; break;
                case 354: action = ComposeAction.ReplySecure; break;
                case 355: action = ComposeAction.ReplyAllSecure; break;
                case 356: action = ComposeAction.ForwardSecure; break;
                default:
                    action = ComposeAction.None;
                    logger.Info(string.Format("Unrecognized default action. Don't recognize button ID: {0}.", buttonId));
                    break;

            }
            return action;
        }

        public static void Push(ComposeAction action, string description)
        {
            logger.Info(string.Format("User action: {0}, source description: {1}.", action, description));
            ComposeActionRegistry.action = action;

            // A description that does not resolve to a binding keeps whatever binding is already
            // stored rather than clearing it.
            var binding = SecureAccountBinding.FromKey(description);
            if (binding != null)
                ComposeActionRegistry.binding = binding;
        }

        public static EInspectorAction ToEAction(this ComposeAction action)
        {
            // New maps to iaNewMail; every action without a case, including None, maps to
            // iaUnknown.
            switch (action)
            {
                case ComposeAction.NewSecure: return EInspectorAction.iaNewE2M;
                case ComposeAction.New: return EInspectorAction.iaNewMail;
                case ComposeAction.ReplySecure: return EInspectorAction.iaReplayMail;
                case ComposeAction.ReplyAllSecure: return EInspectorAction.iaReplyAllMail;
                case ComposeAction.ForwardSecure: return EInspectorAction.iaForwardMail;
                default: return EInspectorAction.iaUnknown;
            }
        }
        public static ComposeAction ToComposeAction(EMail2MsgType eMail2MsgType)
        {
            // Only compose, forward, reply and replyAll have secure actions; other types give
            // None.
            switch (eMail2MsgType)
            {
                case EMail2MsgType.compose: return ComposeAction.NewSecure;
                case EMail2MsgType.forward: return ComposeAction.ForwardSecure;
                case EMail2MsgType.reply: return ComposeAction.ReplySecure;
                case EMail2MsgType.replyAll: return ComposeAction.ReplyAllSecure;
                default: return ComposeAction.None;
            }
        }
    }
}
