using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.SecureMessaging.API.DTO;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.svcData;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using NLog;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// A received (or sent) legacy secure message as its Outlook item shows it: the E2K
    /// signature in the body (the message key and its retrieval status) and the local message
    /// record the key points to (CMessageKey.msgRefId): the intro (IM) body, the sender's details,
    /// attachments, error code and eyes-only kind.
    /// The signature is a block between MESSAGE_KEY_START and MESSAGE_KEY_END lines holding
    /// CCryptoEngine ciphertext of the two-letter status code followed by the key record; the
    /// record may itself be a whole signature block (SecureMessageViewModel.E2k), whose key is
    /// then used.
    /// </summary>
    public class CE2mItem
    {
        private const string MESSAGE_KEY_START = "--------------- BEGIN E-MAIL2 SIGNATURE ---------------";
        private const string MESSAGE_KEY_END = "--------------- END E-MAIL2 SIGNATURE ---------------";
        // The assisted key block is the one COlState writes (resource Email2AssistedKeyText); the
        // registration key block has the same form.
        private const string REGISTRATION_KEY_START = "-----BEGIN EMAIL2 REGISTRATION KEY-----";
        private const string REGISTRATION_KEY_END = "-----END EMAIL2 REGISTRATION KEY-----";
        private const string ASSISTED_KEY_START = "-----BEGIN EMAIL2 ASSISTED KEY-----";
        private const string ASSISTED_KEY_END = "-----END EMAIL2 ASSISTED KEY-----";

        // Keys of the local message record.
        private const string RecStatus = "str-retrievalstatus";
        private const string RecErrorCode = "int-errorcode";
        private const string RecUpdated = "dt-updated";
        private const string RecImBody = "str-imbody";
        private const string RecImBodyFormat = "str-imbodyformat";
        private const string RecExtraInfo = "str-extrainfo";
        private const string RecFyeoType = "str-fyeotype";
        private const string RecAttachments = "enc-attachments";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly Regex HtmlTag = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>The eyes-only options of the message.</summary>
        public class CMessageOptions
        {
            public EForYourEyesOnlyType forYourEyesOnlyType { get; set; }
        }

        public CE2mItem()
        {
            e2K = new CMessageKey();
            retrievalStatus = Ee2mRetrievalStatus.rsUnknown;
            msgGUID = ownerEmail = string.Empty;
            imBodyFormat = EMail2Format.mfHtml;
            options = new CMessageOptions { forYourEyesOnlyType = EForYourEyesOnlyType.disabled };
        }

        public CMessageKey e2K { get; set; }

        public Ee2mRetrievalStatus retrievalStatus { get; set; }

        public string msgGUID { get; set; }

        /// <summary>The address of the account the message belongs to.</summary>
        public string ownerEmail { get; set; }

        /// <summary>The address the notification came to, when the signature names no sender.</summary>
        public string notificationEmailAddress { get; set; }

        /// <summary>The intro (IM) body: the notification's own text, kept when the message is retrieved.</summary>
        public string imBody { get; set; }

        public EMail2Format imBodyFormat { get; set; }

        /// <summary>Encrypted extra details (a CEncoding whose enc-msgDetails holds str-from and str-format).</summary>
        public string e2mExtraInfoStr { get; set; }

        public string CurrentUserId { get; set; }

        public string ReceivedById { get; set; }

        public string SenderId { get; set; }

        public bool isInbox { get; set; }

        public COlAccount olAccount { get; set; }

        /// <summary>The attachments' details (children "attach1".."attachN"); null when there are none.</summary>
        public CEncoding attachments { get; private set; }

        public int errorCode { get; private set; }

        public CMessageOptions options { get; private set; }

        public bool containsIMBody
        {
            get { return !string.IsNullOrEmpty(imBody); }
        }

        public bool isFYEO
        {
            get { return options.forYourEyesOnlyType != EForYourEyesOnlyType.disabled; }
        }

        public bool hasExtraInfo
        {
            get { return !string.IsNullOrEmpty(e2mExtraInfoStr); }
        }

        public int attachmentsCount
        {
            get { return attachments?.length ?? 0; }
        }

        /// <summary>The sender from the extra details, else the sender the signature names.</summary>
        public string msgFromEmail
        {
            get
            {
                var from = GetMsgDetails()?.GetValue("str-from");
                return string.IsNullOrEmpty(from) ? e2K?.sender ?? string.Empty : from;
            }
        }

        /// <summary>The sender as a (dummy) member, named by the address.</summary>
        public CMember msgFromMember
        {
            get { return new CMember(msgFromEmail); }
        }

        /// <summary>The format of the secure body, from the extra details; HTML unless they say text.</summary>
        public EMail2Format msgFormat
        {
            get
            {
                EMail2Format format;
                return CEnumHelper.TryGetEnumValue(GetMsgDetails()?.GetValue("str-format"), out format) ? format : EMail2Format.mfHtml;
            }
        }

        #region signature in the body

        /// <summary>
        /// Finds the first E2K signature block in the body: its start and its length, both marker
        /// lines included. It does not read the block.
        /// </summary>
        public static bool FindE2K(string sBody, out int iPos, out int iLength)
        {
            string inner;
            return FindBlock(sBody, MESSAGE_KEY_START, MESSAGE_KEY_END, out iPos, out iLength, out inner);
        }

        /// <summary>
        /// Finds and reads the first E2K signature block: its place, the message key and the
        /// retrieval status. False, with a null key, when there is no block or it cannot be read.
        /// </summary>
        public static bool FindE2K(string sBody, out CMessageKey oE2k, out int iPos, out int iLength, out Ee2mRetrievalStatus eStatus)
        {
            oE2k = null;
            eStatus = Ee2mRetrievalStatus.rsUnknown;
            string inner;
            if (!FindBlock(sBody, MESSAGE_KEY_START, MESSAGE_KEY_END, out iPos, out iLength, out inner))
                return false;
            return ReadSignature(inner, out oE2k, out eStatus);
        }

        /// <summary>Finds a registration key block; sKey is its text without spaces, line breaks or markup.</summary>
        public static bool FindE2Reg(string sBody, out int iPos, out int iLength, out string sKey)
        {
            return FindKeyBlock(sBody, REGISTRATION_KEY_START, REGISTRATION_KEY_END, out iPos, out iLength, out sKey);
        }

        /// <summary>Finds an assisted-activation key block; sKey is its text without spaces, line breaks or markup.</summary>
        public static bool FindE2AssistedActKey(string sBody, out int iPos, out int iLength, out string sKey)
        {
            return FindKeyBlock(sBody, ASSISTED_KEY_START, ASSISTED_KEY_END, out iPos, out iLength, out sKey);
        }

        /// <summary>
        /// The message whose signature the body holds, with what its local record keeps; null
        /// when the body has no readable signature. sOwnerEmail is the account's address (the
        /// account's own when empty).
        /// </summary>
        public static CE2mItem FindEmail2Item(string sBody, string sOwnerEmail, bool bIsInbox, COlAccount oAccount)
        {
            CMessageKey key;
            int pos, length;
            Ee2mRetrievalStatus status;
            if (!FindE2K(sBody, out key, out pos, out length, out status))
                return null;

            var item = new CE2mItem
            {
                e2K = key,
                retrievalStatus = status,
                msgGUID = key.mailGUID,
                ownerEmail = !string.IsNullOrEmpty(sOwnerEmail) ? sOwnerEmail : oAccount?.email ?? string.Empty,
                isInbox = bIsInbox,
                olAccount = oAccount
            };
            item.LoadMsgInfo();
            return item;
        }

        /// <summary>The signature block of this message with its current retrieval status.</summary>
        public string GenerateSignature()
        {
            var text = CEnumHelper.RetrievalStatusToString(retrievalStatus) + (e2K ?? new CMessageKey()).ToXml();
            return MESSAGE_KEY_START + "\r\n" + CCryptoEngine.PrettyPrint64(CCryptoEngine.EncryptBase(text)) + "\r\n" + MESSAGE_KEY_END;
        }

        #endregion

        #region local message record

        /// <summary>
        /// Sets the retrieval status and error code and writes the message's record (created on
        /// the first save, under the message cache). A record that cannot be written is logged.
        /// </summary>
        public void SaveMsgInfo(Ee2mRetrievalStatus eStatus, int iErrorCode)
        {
            retrievalStatus = eStatus;
            errorCode = iErrorCode;

            var info = new CEncoding();
            info.SetValue(RecStatus, CEnumHelper.RetrievalStatusToString(eStatus));
            info.SetValue(RecErrorCode, iErrorCode);
            info.SetValue(RecUpdated, DateTime.Now);
            info.SetValue(RecImBody, imBody);
            info.SetValue(RecImBodyFormat, imBodyFormat.GetEnumDescription());
            info.SetValue(RecExtraInfo, e2mExtraInfoStr);
            info.SetValue(RecFyeoType, options.forYourEyesOnlyType.ToString());
            info.SetValue(RecAttachments, attachments);
            WriteMsgInfo(info, RecStatus, RecErrorCode, RecUpdated, RecImBody, RecImBodyFormat, RecExtraInfo, RecFyeoType, RecAttachments);
        }

        /// <summary>Replaces the attachments' details and writes them to the message's record.</summary>
        public void UpdateAttachmentsInfo(CEncoding oAttachments)
        {
            attachments = oAttachments;
            var info = new CEncoding();
            info.SetValue(RecAttachments, oAttachments);
            WriteMsgInfo(info, RecAttachments);
        }

        private void WriteMsgInfo(CEncoding info, params string[] keys)
        {
            if (e2K == null)
            {
                logger.Info("CE2mItem :: The message has no key; its record is not written.");
                return;
            }
            var pen = CConfig.pens?.GetPEN(e2K.penGuid) ?? new CPEN { penGuid = e2K.penGuid, isDummy = true };
            try
            {
                CConfig.SaveMsgInfo(e2K, info, pen, keys);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                logger.Info(ex, "CE2mItem :: Cannot write the record of message {0} ('{1}').", e2K.mailGUID, e2K.msgRefId);
            }
        }

        /// <summary>Reads what the message's record keeps; a missing or unreadable record leaves the defaults.</summary>
        private void LoadMsgInfo()
        {
            var record = CfsHelper.ReadEncoding(e2K?.msgRefId);
            if (record == null)
                return;

            if (record.Exists(RecErrorCode))
                errorCode = record.GetValueAsInt(RecErrorCode);
            if (record.Exists(RecImBody))
                imBody = record.GetValue(RecImBody);
            EMail2Format format;
            if (CEnumHelper.TryGetEnumValue(record.GetValue(RecImBodyFormat), out format))
                imBodyFormat = format;
            if (record.Exists(RecExtraInfo))
                e2mExtraInfoStr = record.GetValue(RecExtraInfo);
            EForYourEyesOnlyType fyeo;
            if (CEnumHelper.TryGetEnumValue(record.GetValue(RecFyeoType), out fyeo))
                options.forYourEyesOnlyType = fyeo;
            attachments = record.GetValueAsChild(RecAttachments);
        }

        private CEncoding GetMsgDetails()
        {
            if (!hasExtraInfo)
                return null;
            return new CEncoding(CCryptoEngine.Decrypt(e2mExtraInfoStr)).GetValueAsChild("enc-msgDetails");
        }

        #endregion

        #region block parsing

        private static bool FindBlock(string sBody, string sStart, string sEnd, out int iPos, out int iLength, out string sInner)
        {
            iPos = 0;
            iLength = 0;
            sInner = null;
            if (string.IsNullOrEmpty(sBody))
                return false;
            var start = sBody.IndexOf(sStart, StringComparison.Ordinal);
            if (start < 0)
                return false;
            var end = sBody.IndexOf(sEnd, start + sStart.Length, StringComparison.Ordinal);
            if (end < 0)
                return false;
            iPos = start;
            iLength = end + sEnd.Length - start;
            sInner = sBody.Substring(start + sStart.Length, end - start - sStart.Length);
            return true;
        }

        private static bool FindKeyBlock(string sBody, string sStart, string sEnd, out int iPos, out int iLength, out string sKey)
        {
            string inner;
            sKey = string.Empty;
            if (!FindBlock(sBody, sStart, sEnd, out iPos, out iLength, out inner))
                return false;
            sKey = CleanBlockText(inner);
            return sKey.Length > 0;
        }

        /// <summary>The block's text as written: HTML markup and entities (the body may be HTML) and whitespace removed.</summary>
        private static string CleanBlockText(string sInner)
        {
            var text = WebUtility.HtmlDecode(HtmlTag.Replace(sInner ?? string.Empty, string.Empty));
            var result = new StringBuilder(text.Length);
            foreach (var c in text)
                if (!char.IsWhiteSpace(c))
                    result.Append(c);
            return result.ToString();
        }

        private static bool ReadSignature(string sInner, out CMessageKey oKey, out Ee2mRetrievalStatus eStatus)
        {
            oKey = null;
            eStatus = Ee2mRetrievalStatus.rsUnknown;
            string text;
            try
            {
                text = CCryptoEngine.DecryptBase(CleanBlockText(sInner));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                logger.Info("CE2mItem :: An E2K signature was found but cannot be read ({0}).", ex.Message);
                return false;
            }
            if (text.Length < 2)
                return false;

            eStatus = CEnumHelper.RetrievalStatusFromString(text.Substring(0, 2));
            var record = text.Substring(2);

            // A signature made from a view model's E2k holds a whole inner block: its key is the
            // message's key, while the outer status stands.
            int pos, length;
            string inner;
            Ee2mRetrievalStatus innerStatus;
            if (FindBlock(record, MESSAGE_KEY_START, MESSAGE_KEY_END, out pos, out length, out inner))
                return ReadSignature(inner, out oKey, out innerStatus);

            oKey = CMessageKey.Parse(record);
            return oKey != null;
        }

        #endregion
    }
}
