/*
 * Process-wide nullable settings shared through static properties. Null means a value was never
 * set, which is distinct from false, and no code here loads or reads them.
 */
namespace SecMsg.ClientLib.Utilities
{
    public static class RegistryUtils
    {
        public static bool? FeatureFlagsDefault { get; set; }

        public static bool? HideButtonsForSendDocumentsForApproval { get; set; }

        public static bool? HideNewSecureButtons { get; set; }

        public static bool? HideUnusedFunctionalityMessageDetailsComposingMessage { get; set; }

        public static bool? HideDisabledFunctionalityInInboxFolder { get; set; }

        public static bool? HideDisabledFunctionalityInNewSecureDropdown { get; set; }

        public static bool? RemoveNoteOnRecallPopupDocumentsForApproval { get; set; }
    }
}
