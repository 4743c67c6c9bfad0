/*
 * Adds a LoadedInWindow string to the base add-in extension data.
 */
namespace galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects
{
	class AuthUIDetailsDataObject : OutlookAddinDetailsDataObject
    {
        public string LoadedInWindow { get; set; }
    }
}
