namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>
    /// A participant of a legacy message as the service knows it. A dummy member holds only the
    /// address, until the service's details replace it (UpdateInfo).
    /// </summary>
    public class CMember
    {
        public CMember()
        {
            email = string.Empty;
            fullName = string.Empty;
            isDummy = true;
        }

        /// <summary>A dummy member for the address, named by the address until details are known.</summary>
        public CMember(string sEmail)
            : this()
        {
            email = (sEmail ?? string.Empty).ToLower();
            fullName = sEmail ?? string.Empty;
        }

        public string email { get; set; }

        public string fullName { get; set; }

        public bool isDummy { get; set; }

        /// <summary>
        /// Takes the details of another entry for the same member. Null or dummy entries carry no
        /// details and leave this one as it is.
        /// </summary>
        public void UpdateInfo(CMember oMember)
        {
            if (oMember == null || oMember.isDummy)
                return;
            if (!string.IsNullOrEmpty(oMember.email))
                email = oMember.email;
            fullName = oMember.fullName;
            isDummy = false;
        }
    }
}
