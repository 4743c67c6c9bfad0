using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client
{
    /// <summary>
    /// A provider (PEN): a secure messaging service an activation belongs to, with its addresses
    /// and profile. Kept by CPENList as JSON; a dummy PEN stands for a service the add-in does
    /// not know.
    /// </summary>
    public class CPEN
    {
        public CPEN()
        {
            penGuid = penName = penCode = servicesURL = wciUrl = string.Empty;
            penProfile = new CPENProfile();
        }

        /// <summary>A PEN from an old (V16) service record; its guid is the record's str-penGuid.</summary>
        public CPEN(CEncoding oPackage)
            : this()
        {
            if (oPackage == null)
                return;
            penGuid = oPackage.GetValue("str-penGuid");
            penProfile.penName = oPackage.GetValue("str-penName");
        }

        public string penGuid { get; set; }

        public string penName { get; set; }

        public string penCode { get; set; }

        /// <summary>The address of the service's API.</summary>
        public string servicesURL { get; set; }

        /// <summary>The address of the service's web client.</summary>
        public string wciUrl { get; set; }

        public int certLevel { get; set; }

        public bool isDummy { get; set; }

        public CPENProfile penProfile { get; set; }
    }

    /// <summary>The settings a provider gives its clients.</summary>
    public class CPENProfile
    {
        public string penName { get; set; }

        /// <summary>The reply-to address put on notifications, so replies do not go to the service.</summary>
        public string doNotReplyEmailAddress { get; set; }

        public bool disableDraftHooks { get; set; }

        /// <summary>Whether attachments are uploaded in the background (QueueMonitor).</summary>
        public bool useAsyncUpload { get; set; }

        /// <summary>The total attachment size in bytes above which uploads go to the background.</summary>
        public long useAsyncUploadThreshold { get; set; }

        public string challengeResponseAuthCaption { get; set; }
    }
}
