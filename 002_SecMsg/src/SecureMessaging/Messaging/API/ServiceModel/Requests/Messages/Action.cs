namespace SecureMessaging.Messaging.API.ServiceModel.Requests.Messages
{
    /// <summary>
    /// What the reader does with a message fetched with its password: Open reads it, body
    /// included.
    /// </summary>
    public enum Action
    {
        Open
    }
}
