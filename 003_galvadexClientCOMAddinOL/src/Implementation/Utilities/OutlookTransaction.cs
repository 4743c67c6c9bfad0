using System.Runtime.CompilerServices;
using torvelia.Client.ToolbarUi;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// The add-in's transaction: what happens after one Outlook event (selection change, send,
    /// ribbon click ...) carries the same "#PREFIXn#" mark in the log, also across awaits. The data
    /// kept with it is the view model the transaction works on.
    /// </summary>
    public class OutlookTransaction
    {
        public SecureMessageViewModel ViewModel { get; set; }

        /// <summary>
        /// Starts a new transaction in the current logical call context, replacing the current
        /// one, and returns its data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OutlookTransaction Start(string prefix, string description)
        {
            var data = new OutlookTransaction();
            SecureMessagingTransaction<OutlookTransaction>.InitializeTransaction(prefix, description, data);
            return data;
        }

        /// <summary>
        /// The current transaction, or null. Pass it to Continue on another thread or task.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureMessagingTransaction<OutlookTransaction> GetCurrentTransaction()
        {
            return SecureMessagingTransaction<OutlookTransaction>.GetTransactionData();
        }

        /// <summary>
        /// Makes the given transaction current; a null leaves the current one in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Continue(SecureMessagingTransaction<OutlookTransaction> transaction)
        {
            SecureMessagingTransaction<OutlookTransaction>.ContinueTransaction(transaction);
        }

        /// <summary>
        /// Takes the current transaction out of the call context and returns it for Continue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureMessagingTransaction<OutlookTransaction> Suspend()
        {
            return SecureMessagingTransaction<OutlookTransaction>.RemoveTransaction();
        }
    }
}
