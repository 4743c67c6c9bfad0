namespace galvadex.Client.COMAddin.OL.Implementation.Update
{
    /// <summary>What a version check asks of the user: nothing, an optional update, or a required one.</summary>
    public enum UpdateAction
    {
        None,
        Suggest,
        Require
    }
}
