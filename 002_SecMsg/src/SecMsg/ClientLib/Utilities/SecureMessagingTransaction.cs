using NLog;
using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace SecMsg.ClientLib.Utilities
{
    /// <summary>
    /// Tracks a transaction through several async calls.
    /// 
    /// To start a transaction call:
    ///      SecureMessagingTransaction[TData].InitializeTransaction(...);
    /// To finish a transaction call:
    ///      SecureMessagingTransaction[TData].RemoveTransaction().
    /// 
    /// Designed to be encapsulated within a static accessor.
    /// Requires [MethodImpl(MethodImplOptions.NoInlining)] to protect against losing context.
    /// </summary>
    /// <typeparam name="T">The type of the transaction payload</typeparam>
    [Serializable]
    public class SecureMessagingTransaction<T> : ISecureMessagingTransaction
    {
        /// <summary>
        /// Each closed generic type has its own counter, so ids are unique per payload type only.
        /// </summary>
        private static long next_transaction_id = 1;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The data that is being tracked.
        /// </summary>
        private T data;
        public T Data
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// The Prefix, e.g. MLR, DFA, ...
        /// </summary>
        public string Prefix { get; private set; }

        /// <summary>
        /// The transaction id.
        /// </summary>
        private long transaction_id;
        public long Id
        {
            get { return transaction_id; }
        }

        private SecureMessagingTransaction(string prefix, T data)
        {
            this.Prefix = prefix;
            this.data = data;
            // Interlocked keeps ids unique when transactions start on several threads at once.
            this.transaction_id = Interlocked.Increment(ref next_transaction_id) + 1;
        }

        /// <summary>
        /// Starts an transaction. This updates the context with the transaction
        /// data.
        /// </summary>
        /// <param name="transactionData"></param>
        public static void InitializeTransaction(string prefix, string description, T transactionData)
        {
            SecureMessagingTransaction<T> transaction = new SecureMessagingTransaction<T>(prefix, transactionData);
            // Stored in the logical call context, which flows into async continuations. The key
            // includes the payload type name, so transactions with different payload types do not
            // overwrite each other.
            CallContext.LogicalSetData("SecureMessagingTransaction" + typeof(T).FullName, transaction);

            // Logged as prefix and id between hashes, e.g. "#MLR42#", so log lines of one
            // transaction can be searched together.
            logger.Info(string.Format("Starting transaction #{0}{1}# --{2}", prefix, transaction.transaction_id, description));
        }

        /// <summary>
        /// Get the current transaction data.
        /// </summary>
        /// <returns></returns>
        public static SecureMessagingTransaction<T> GetTransactionData()
        {
            return CallContext.LogicalGetData("SecureMessagingTransaction" + typeof(T).FullName) as SecureMessagingTransaction<T>;
        }

        /// <summary>
        /// Gets the transaction - if there is one - e.g. SecureMessagingTransaction{MessageType}.GetTransaction();
        /// </summary>
        /// <returns></returns>
        public static ISecureMessagingTransaction GetTransaction()
        {
            return CallContext.LogicalGetData("SecureMessagingTransaction" + typeof(T).FullName) as ISecureMessagingTransaction;
        }

        /// <summary>
        /// Continues a previous transaction.
        /// </summary>
        /// <param name="transaction"></param>
        public static void ContinueTransaction(SecureMessagingTransaction<T> transaction)
        {
            // A null transaction is ignored and any current one stays in place.
            if (transaction == null)
                return;

            CallContext.LogicalSetData("SecureMessagingTransaction" + typeof(T).FullName, transaction);
            logger.Info(string.Format("Starting transaction #{0}{1}#", transaction.Prefix, transaction.transaction_id));
        }

        /// <summary>
        /// Returns an existing transaction and removes it from the current call context.
        /// </summary>
        /// <returns></returns>
        public static SecureMessagingTransaction<T> RemoveTransaction()
        {
            var data = GetTransaction();
            // Clears the slot only in the current logical context; contexts that already flowed
            // elsewhere keep their copy.
            CallContext.LogicalSetData("SecureMessagingTransaction" + typeof(T).FullName, null);
            return data as SecureMessagingTransaction<T>;
        }
    }
}
