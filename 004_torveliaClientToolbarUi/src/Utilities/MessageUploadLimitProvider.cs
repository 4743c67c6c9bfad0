using torvelia.Client.ToolbarUi.Resources;

namespace torvelia.Client.ToolbarUi.Utilities
{
    /// <summary>
    /// The upload limit shown while composing: the portal's limit, or the larger one when the user
    /// may send large files.
    /// </summary>
    public static class MessageUploadLimitProvider
    {
        public static string GetMessageUploadLimitText(long settingsMax, long actualMax, bool canUploadLargeFile)
        {
            return ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(canUploadLargeFile ? actualMax : settingsMax);
        }

        public static string GetMessageUploadLimitTooltipText(long settingsMax)
        {
            return ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(settingsMax);
        }
    }
}
