/*
 * Downloads a secure message and, when the failure wraps a messaging service exception, hands it
 * to the error handler with the service's error code, the message and its activation.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using System;
using System.Linq;
using System.Windows;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	/// <summary>
	/// Downloads a message; service errors are shown to the user through the pellemex error
	/// handler.
	/// </summary>
	public class RetrieveMessageCommand : AsyncCommand
	{
        private readonly SecureMessageViewModel message;
		private Panes.WpfPelleMexControlErrorHandler errorHandler = new Panes.WpfPelleMexControlErrorHandler();
		public RetrieveMessageCommand(SecureMessageViewModel message) : base()
		{
			this.message = message;
		}

        public override async System.Threading.Tasks.Task OnExecuteAsync(object parameter)
        {
            try
			{
                var retriever = new MessageRetriever();
                await retriever.RetrieveMessage(message);
			}
			catch (Exception e)
			{

                // Takes the first SecureMessagingServicesException among the exceptions yielded by
                // GetInnerExceptions; any other failure is rethrown unchanged, so callers still
                // see it.
                var serviceException = e.GetInnerExceptions().ToList().TakeFirst<SecureMessagingServicesException>();
                if (serviceException == null)
                {
                    throw;
                }
				// The activation is looked up only when the message carries an activation GUID;
				// otherwise the error handler receives a null activation.
				var g = message?.PenInfo?.ActivationGuid;
				CActivation a = null;
				if (g != null)
				{
					a = CConfig.GetActivationByGUID(g);
				}

                // A non-numeric ErrorCode is handled as code 0, like other unknown errors.
                errorHandler.HandleError(int.TryParse(serviceException.Response.ErrorCode, out var errorCode) ? errorCode : 0, new Panes.WpfPelleMexControlErrorHandler.ErrorData()
				{
					Error = serviceException,
					Message = message,
					Activation = a,
				});
            }
        }
    }
}
