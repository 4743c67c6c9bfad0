namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    /// <summary>
    /// Which addresses of an item AddressResolver.Resolve looks at: only the account that received
    /// it, or only its sender.
    /// </summary>
    public enum EResolveWhat
    {
        ReceivedByOnly,
        SenderOnly
    }
}
