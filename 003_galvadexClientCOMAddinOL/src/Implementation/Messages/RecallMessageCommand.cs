/*
 * Recalls a sent secure message, first checking that the message has an account binding; any
 * failure is logged instead of being raised to the caller.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	public class RecallMessageCommand : BasicCommand
	{
		SecureMessageViewModel message;
		static Logger logger = LogManager.GetCurrentClassLogger();
        public RecallMessageCommand(SecureMessageViewModel message) : base()
		{
			this.message = message;
		}

		public async override void OnExecute(object parameter)
		{
            try
			{
                COlState.DisableSecWarning();
                // The binding on PenInfo takes precedence; the message's own binding is used only
                // when PenInfo or its binding is null.
                if ((message.PenInfo?.Binding ?? message.Binding) == null)
				{
					logger.Error("Cannot find binding for message. Recall failed.");
                    return;
                }

                await MessageRecall.Recall(message);
                

            }
			catch (Exception e)
			{
				logger.Error(e, "Can't recall message. Please try again...");
			}
        }
	}
}
