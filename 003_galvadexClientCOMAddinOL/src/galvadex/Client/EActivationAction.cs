namespace galvadex.Client
{
    /// <summary>What happened to an activation, as CConfig reports it to onActivationsChangedEvent.</summary>
    public enum EActivationAction
    {
        aaAdded,
        aaUpdated,
        aaDeleted
    }
}
