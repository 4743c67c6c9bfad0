using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>
    /// The key of a legacy secure message, as its E2K signature carries it (an XML &lt;data&gt;
    /// record): the service (penGuid) and its address, the message (mailGUID), the sender and the
    /// path of the local message record (msgRefId).
    /// </summary>
    public class CMessageKey
    {
        private string host;
        private string mailId;
        private string parentMailId;

        public CMessageKey()
        {
            host = penGuid = mailGUID = msgRefId = sender = string.Empty;
            mailId = parentMailId = "-1";
        }

        public string penGuid { get; set; }

        public string mailGUID { get; set; }

        /// <summary>The path of the local message record; empty until one is written (CConfig.SaveMsgInfo).</summary>
        public string msgRefId { get; set; }

        public string sender { get; set; }

        /// <summary>
        /// Reads the key record. The values are taken as written (the signature writer does not
        /// escape them); missing ones stay empty. Null when the text holds neither a service nor a
        /// message.
        /// </summary>
        internal static CMessageKey Parse(string sData)
        {
            if (string.IsNullOrEmpty(sData))
                return null;
            var key = new CMessageKey
            {
                host = Read(sData, "host"),
                penGuid = Read(sData, "serviceguid"),
                mailGUID = Read(sData, "mailguid"),
                msgRefId = Read(sData, "msgrefid"),
                sender = Read(sData, "sender")
            };
            key.mailId = Read(sData, "mailid", key.mailId);
            key.parentMailId = Read(sData, "parentmailid", key.parentMailId);
            if (key.penGuid.Length == 0 && key.mailGUID.Length == 0)
                return null;
            return key;
        }

        /// <summary>The key record, in the form the E2K signature carries it.</summary>
        internal string ToXml()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<data>\r\n" +
                   "\t<host>" + host + "</host>\r\n" +
                   "\t<serviceguid>" + penGuid + "</serviceguid>\r\n" +
                   "\t<mailguid>" + mailGUID + "</mailguid>\r\n" +
                   "\t<mailid>" + mailId + "</mailid>\r\n" +
                   "\t<parentmailid>" + parentMailId + "</parentmailid>\r\n" +
                   "\t<msgrefid>" + msgRefId + "</msgrefid>\r\n" +
                   "\t<sender>" + sender + "</sender>\r\n" +
                   "</data>";
        }

        private static string Read(string sData, string sTag, string sDefault = "")
        {
            var match = Regex.Match(sData, "<" + sTag + @"\s*>(.*?)</" + sTag + @"\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value.Trim() : sDefault;
        }
    }
}
