namespace galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects
{
    /// <summary>The kind of a sent attachment, as its name goes into the send telemetry.</summary>
    public enum TypeOfAttachmentEnumDataObject
    {
        SecureFile,
        DocumentForApproval
    }
}
