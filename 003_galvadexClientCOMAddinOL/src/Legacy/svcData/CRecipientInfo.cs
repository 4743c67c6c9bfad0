namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>A recipient of a legacy message: the address it was sent to and what is known of the member.</summary>
    public class CRecipientInfo
    {
        public CRecipientInfo(string sEmail)
        {
            email = (sEmail ?? string.Empty).ToLower();
            memberInfo = new CMember(sEmail);
        }

        public string email { get; set; }

        public CMember memberInfo { get; set; }
    }
}
