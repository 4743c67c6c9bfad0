/*
 * Exception for a failed operation on a secure account binding. The binding and a numeric error
 * code are fixed at construction. A title can also be set at construction, and handlers may attach
 * registration-confirmation data and a cancellation token afterwards.
 */
using System;
using System.Threading;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;

namespace galvadex.Client.COMAddin.OL.Implementation.Bindings
{
    public class BindingException : Exception
    {
        public SecureAccountBinding Binding { get; private set; }
        public int ErrorCode { get; private set; }
        public RegistrationConfirmationInfo RegistraionConfirmationKey { get; set; }
        public CancellationToken SelectionToken { get; set; }
        public string Title { get; }
        
        public BindingException(SecureAccountBinding binding, int errCode, string message) : base(message)
        {
            this.ErrorCode = errCode;
            this.Binding = binding;
        }

        /// <summary>
        /// Title is get-only, so only this overload sets it; the other leaves it null.
        /// </summary>
        public BindingException(SecureAccountBinding binding, int errCode, string message, string title) : this(binding, errCode, message)
        {
            this.Title = title;
        }
    }
}
