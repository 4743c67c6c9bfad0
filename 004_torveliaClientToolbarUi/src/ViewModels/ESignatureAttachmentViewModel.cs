/*
 * Extends a mail attachment with electronic-signature state: the list of signatures, the current
 * user's signature and signed date, a declined date and a deadline inherited from the base.
 * Computed properties (colours, summary text, visibility, whether every signer has signed) are
 * read through the base class's Get with a calculator and a list of the properties they depend on.
 * The colour and summary rules are ordered chains of checks in which the first matching state
 * wins. Display name and file name helpers decide which file types can be designed.
 */
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using Newtonsoft.Json;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.IO;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class ESignatureAttachmentViewModel : MailAttachment
    {
        /// <summary>
        /// Both constructors give Signatures an empty list and set IsEsign, so AllSigned and
        /// IsSignedBy can enumerate Signatures without a null check.
        /// </summary>
        public ESignatureAttachmentViewModel() : base()
        {
            Signatures = new List<Signature>();
            IsEsign = true;
        }
        public ESignatureAttachmentViewModel(string serviceUrl) : base()
        {
            ServiceUrl = serviceUrl;
            Signatures = new List<Signature>();
            IsEsign = true;
        }

       #region Properties (4) 

        /// <summary>
        /// Only a few states change the text colour: recalled, deleted and, when none of signed,
        /// declined or deadline-passed applies first, expired. Every other state falls through to
        /// the normal foreground. For example, an expired attachment whose signers have all signed
        /// keeps the normal foreground because AllSigned is tested before IsExpired.
        /// </summary>
        public override System.Windows.Media.Brush ForegroundColour
        {
            get
            {
                return Get<Brush>(() =>
                {
                    if (IsRecalled)
                    {
                        return RecalledBackground;
                    }
                    if (IsDeleted)
                    {
                        return DeletedBackground;
                    }
                    if (AllSigned)
                    {
                        return NormalForeground;
                    }
                    if (IsDeclined)
                    {
                        return NormalForeground;
                    }
                    if (IsDeadlinePassed)
                    {
                        return NormalForeground;
                    }
                    if (IsExpired)
                    {
                        return ExpiredBackground;
                    }
                    if (IsDeadline)
                    {
                        return NormalForeground;
                    }
                    if (IsSignatureRequired)
                    {
                        return NormalForeground;
                    }
                    return NormalForeground;
                }, () => IsExpired, () => IsDeadlinePassed, () => IsDeadline, () => IsDeclined, () => IsDeleted, () => AllSigned, () => IsSignatureRequired);
            }
            set { Set(value, "ForegroundColour"); }
        }

        /// <summary>
        /// The background follows a different priority from the foreground: recalled, deleted,
        /// declined, all signed, deadline passed, deadline set, signature required, expired, then
        /// normal. For example, an attachment that is both declined and fully signed shows the
        /// declined background, because IsDeclined is tested first.
        /// </summary>
        public override System.Windows.Media.Brush BackgroundColour
        {
            get
            {
                return Get<Brush>(() =>
                {
                    if (IsRecalled)
                    {
                        return RecalledBackground;
                    }
                    if (IsDeleted)
                    {
                        return DeletedBackground;
                    }
                    if (IsDeclined)
                    {
                        return DeclinedBackground;
                    }
                    if (AllSigned)
                    {
                        return SignedBackground;
                    }
                    if (IsDeadlinePassed)
                    {
                        return DeadlinePassedBackground;
                    }
                    if (IsDeadline)
                    {
                        return DeadlineBackground;
                    }
                    if (IsSignatureRequired)
                    {
                        return SignatureRequiredBackground;
                    }
                    if (IsExpired)
                    {
                        return ExpiredBackground;
                    }
                    return NormalAttachmentBackground;
                }, () => IsExpired, () => IsDeadlinePassed, () => IsDeadline, () => IsDeclined, () => IsDeleted, () => AllSigned, () => IsSignatureRequired);
            }
            set { Set(value, "BackgroundColour"); }
        }

        /// <summary>
        /// Builds the upper-cased status line shown on the attachment tile; the first matching rule
        /// decides the text.
        /// </summary>
        private string GetSignatureSummary()
        {
            if (IsInDesignModeStatic)
            {
                return "YOU SIGNED AT 9:29AM";
            }

            if (IsDeclined)
            {
                return SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_TILE.SIGN_DECLINE].ToUpper();
            }

            // With a deadline, a passed deadline on a received item wins. Next a known signing
            // date for the user gives a "signed at" text for today or a "signed on" text for other
            // days. Otherwise the text is "please sign by" or "deadline set", with {deadlineDate}
            // replaced.
            if (Deadline.HasValue)
            {
                string summary = null;

                if (IsDeadlinePassed && !IsSentItem)
                {
                    return SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DEADLINE_SEND_PASS.TITLE].ToUpper();
                }
                // Finding the user's signature also sets IsSigned as a side effect of reading the
                // summary. Without a SignedDate the code goes on to the deadline wording.
                if (UserSignature != null)
                {
                    IsSigned = true;
                    if (SignedDate.HasValue)
                    {
                        return (SignedDate.Value.Date == DateTime.Today ? SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_TILE.SIGNED_AT] : SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_TILE.SIGNED_ON]).Replace("{signedDate}", SignedDate.Value.ShortFormat()).ToUpper();
                    }
                }
                if (IsSignatureRequired)
                {
                    summary = SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_TILE.PLEASE_SIGN_BY];
                }
                else
                {
                    summary = SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DEADLINE.DEADLINE_SET];
                }

                summary = summary.Replace("{deadlineDate}", Deadline.Value.ShortFormatWithRemainder()).ToUpper();
                return summary;
            }
            
            // Without a deadline, only an attachment that still needs a signature gets text; all
            // others return an empty string.
            if (IsSignatureRequired)
            {
                return SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_TILE.SIGN].ToUpper();
            }
            return string.Empty;

        }

        public bool IsSignatureRequired
        {
            get { return Get<Boolean>(false, "IsSignatureRequired"); }
            set { Set(value, "IsSignatureRequired"); }
        }
        public bool IsSigned
        {
            get { return Get<Boolean>(false, "IsSigned"); }
            set { Set(value, "IsSigned"); }
        }
        public string SignatureSummary
        {
            get
            {
                // Recomputed from GetSignatureSummary, with Deadline, Signatures, UserSignature,
                // AllSigned, SignedDate and IsDeclined listed as its dependencies.
                return Get<String>(GetSignatureSummary, () => Deadline, () => Signatures, () => UserSignature, () => AllSigned, () => SignedDate, () => IsDeclined);
            }
        }

        public string ConfirmSignBySummary
        {
            get
            {
                return Get<string>(GetSignBySummary, () => Deadline);
            }
        }

        /// <summary>
        /// Returns empty when no deadline is set; a missing resource string is treated as empty, so
        /// the Replace call never runs on null.
        /// </summary>
        private string GetSignBySummary()
        {
            if (!Deadline.HasValue)
            {
                return string.Empty;
            }
            return (SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_CONFIRM_SEND.DEADLINE] ?? "").Replace("{deadlineDate}", Deadline.Value.ShortFormat());
        }

        /// <summary>
        /// True only when at least one signature has a user and every signature that has a user
        /// also has a signed date. Entries without a user are ignored, so an empty list gives
        /// false. For example, one signed entry plus one entry with no user gives true.
        /// </summary>
        public bool AllSigned
        {
            get { return Get<Boolean>(() => Signatures.Any(s => s.User != null) && Signatures.Where(s => s.User != null).All(s => s.SignedDate.HasValue), () => Signatures); }
        }

        #endregion Properties 

        public bool ShowSignatureSummary
        {
            get { return Get<bool>(RecalcShowSignatureSummary, () => IsDownloading, () => IsUploading, () => IsSignatureRequired, () => IsCompose, () => Deadline, () => AllSigned, () => IsDeleted, () => IsExpired); }
        }
        /// <summary>
        /// Deleted, expired and in-transfer attachments never show the summary. While composing it
        /// shows only when a deadline is set. On a received item a required signature shows it,
        /// completed signing hides it, and otherwise a deadline alone shows it. So a received,
        /// fully signed item with a deadline returns false, because AllSigned is checked before
        /// Deadline.
        /// </summary>
        private bool RecalcShowSignatureSummary()
        {
            if (IsDeleted)
            {
                return false;
            }
            if (IsExpired)
            {
                return false;
            }
            if (IsDownloading || IsUploading)
            {
                return false;
            }
            if (IsCompose)
            {
                if (Deadline.HasValue)
                {
                    return true;
                }
            }
            if (IsCompose)
            {
                return false;
            }
            if (IsSignatureRequired)
            {
                return true;
            }
            if (AllSigned)
            {
                return false;
            }
            if (Deadline.HasValue)
            {
                return true;
            }
            return false;
        }
        public bool IsDesignAvailable
        {
            get
            {
                return Get<bool>(() =>
                {
                    // A null FullName gives a null extension, which is not in the list, so the
                    // result is false. The extension is lower-cased first, so ".PDF" matches
                    // ".pdf".
                    string fileExt = Path.GetExtension(FullName)?.ToLower();
                    return designAvailableFormats.Contains(fileExt);
                }, () => FullName);
            }
        }

        #region Methods (1) 

        private static readonly string[] designAvailableFormats = new string[] { ".pdf", ".doc", ".docx", ".jpg", ".png", ".gif" };
        public class ESigAttachmentRemovedEventArgs : EventArgs
        {
            public ESigAttachmentRemovedEventArgs() : base()
            {

            }
        }
        #endregion Methods 

        public List<Signature> Signatures { get; private set; }

        /// <summary>
        /// Returns true only if the first signature whose user's email equals the address exactly
        /// (case-sensitive) has a signed date. Entries with no user give a null email, so a null
        /// address matches the first such entry.
        /// </summary>
        public bool IsSignedBy(string emailAddress)
        {
            var userSignature = Signatures.FirstOrDefault(sig => sig.User?.Email == emailAddress);
            if (userSignature == null)
            {
                return false;
            }
            return userSignature.SignedDate.HasValue;
        }

        protected override string AttachmentUriType { get { return "d"; } }

        public Signature UserSignature
        {
            get { return Get<Signature>(null, "UserSignature"); }
            set { Set(value, "UserSignature"); }
        }

        public DateTime? SignedDate
        {
            get { return Get<DateTime?>(null, "SignedDate"); }
            set { Set(value, "SignedDate"); }
        }

        public bool IsDeclined
        {
            get { return Get<bool>(() => DeclinedDate.HasValue, () => DeclinedDate); }
        }
        public DateTime? DeclinedDate
        {
            get { return Get<DateTime?>(null, "DeclinedDate"); }
            set { Set(value, "DeclinedDate"); }
        }

        /// <summary>
        /// Keeps only the file name without its extension: "report.pdf" is stored as "report". Null
        /// or whitespace input is stored as an empty string.
        /// </summary>
        public override string DisplayName
        {
            get { return Get<string>(null, "DisplayName"); }
            set
            {
                Set(
                    string.IsNullOrWhiteSpace(value)
                    ? string.Empty
                    : Path.GetFileNameWithoutExtension(value), "DisplayName");
            }
        }
        /// <summary>
        /// When no FullName has been stored, falls back to the file-name part of FullPath. For
        /// example, c:\docs\b.pdf gives "b.pdf". It returns null when both are missing.
        /// </summary>
        public string FullName
        {
            get { return Get<string>(null, "FullName") ?? (FullPath != null ? Path.GetFileName(FullPath) : null); }
            set { Set(value, "FullName"); }
        }
        public bool IsDesignable
        {
            // DisplayName has its extension removed by its setter, so the extension is read from
            // FullName.
            get { return Get<bool>(() => { string ext = Path.GetExtension(FullName)?.ToUpper(); return !(new string[] { ".XLS", ".XLSX", ".PPT", ".PPTX", ".GIF", ".PNG", ".JPG" }).Contains(ext); }, () => FullName); }
        }
    }
}
