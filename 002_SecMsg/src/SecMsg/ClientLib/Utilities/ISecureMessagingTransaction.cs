namespace SecMsg.ClientLib.Utilities
{
    /// <summary>
    /// The transaction a log line belongs to: its kind (Prefix) and its running number (Id).
    /// </summary>
    public interface ISecureMessagingTransaction
    {
        string Prefix { get; }
        long Id { get; }
    }
}
