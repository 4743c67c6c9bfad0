/*
 * Binds one attachment of a secure message to the pane. It holds observable properties read and
 * written through ViewModelBase's Get and Set, the commands its owner assigns, and the brushes for
 * its row. It also builds web app addresses for preview, review-and-sign and signature design.
 * Commands, brushes and the progress object carry JsonIgnore, so serialized JSON holds only the
 * attachment's data. AttachmentUriType and the two colour properties are virtual, so a derived
 * type can change the address segment and the row colours.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using torvelia.Client.ToolbarUi.ViewModels;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// How far the download of an attachment is, from 0 to 1.
    /// </summary>
    public class AttachmentDownloadProgress : ViewModelBase
    {
        public double Progress { get => Get(0d); set => Set(value); }
    }

    /// <summary>
    /// One attachment of a secure message, as the pane shows it: a file, a folder or an
    /// e-signature document, being composed or received, with its state and the commands on it.
    /// </summary>
    public class MailAttachment : ViewModelBase
    {
        public MailAttachment()
        {
            // Created here so that bindings to DownloadProgress.Progress have an object from the
            // start. Json.NET also runs this constructor, so a deserialized attachment gets a
            // fresh progress object even though the property is ignored in JSON.
            DownloadProgress = new AttachmentDownloadProgress();
        }

        public int Id { get => Get(0); set => Set(value); }
        /// <summary>
        /// Identifies the attachment in every web app address built below, written in D format:
        /// hyphenated, without braces.
        /// </summary>
        public Guid AttachmentGuid { get => Get(Guid.Empty); set => Set(value); }
        public Guid? FolderGuid { get => Get<Guid?>(null); set => Set(value); }
        public Guid MessageGuid { get => Get(Guid.Empty); set => Set(value); }
        public virtual string DisplayName { get => Get<string>(null); set => Set(value); }
        public string FullPath { get => Get<string>(null); set => Set(value); }
        public string Format { get => Get<string>(null); set => Set(value); }
        public long Size { get => Get(0L); set => Set(value); }
        public string ServiceUrl { get => Get<string>(null); set => Set(value); }
        public string BindingKey { get => Get<string>(null); set => Set(value); }
        public string OutlookMailItemId { get => Get<string>(null); set => Set(value); }
        public string Status { get => Get<string>(null); set => Set(value); }
        public string UploadedBy { get => Get<string>(null); set => Set(value); }
        public DateTime UploadedOn { get => Get(DateTime.MinValue); set => Set(value); }
        public AttachmentStatusEnum AttachmentStatus { get => Get(AttachmentStatusEnum.New); set => Set(value); }
        public PelleMexAttachmentInformation AttachmentInfo { get => Get<PelleMexAttachmentInformation>(null); set => Set(value); }
        public DateTime? Deadline { get => Get<DateTime?>(null); set => Set(value); }
        public List<SignatureDraft> InPlaceSignatures { get => Get<List<SignatureDraft>>(null); set => Set(value); }

        public bool IsEsign { get => Get(false); set => Set(value); }
        public bool IsFolder { get => Get(false); set => Set(value); }
        public bool IsCompose { get => Get(false); set => Set(value); }
        public bool IsSentItem { get => Get(false); set => Set(value); }
        public bool IsDownloading { get => Get(false); set => Set(value); }
        public bool IsDownloaded { get => Get(false); set => Set(value); }
        public bool IsUploading { get => Get(false); set => Set(value); }
        public bool IsUploaded { get => Get(false); set => Set(value); }
        public bool IsFailed { get => Get(false); set => Set(value); }
        public bool IsDeleted { get => Get(false); set => Set(value); }
        public bool IsExpired { get => Get(false); set => Set(value); }
        public bool IsRecalled { get => Get(false); set => Set(value); }
        public bool IsDeadline { get => Get(false); set => Set(value); }
        public bool IsDeadlinePassed { get => Get(false); set => Set(value); }
        public bool IsEmbedded { get => Get(false); set => Set(value); }
        public bool IsIncluded { get => Get(false); set => Set(value); }
        public bool IsLinked { get => Get(false); set => Set(value); }
        public bool IsActive { get => Get(false); set => Set(value); }
        public bool IsStoreInOlAllowed { get => Get(false); set => Set(value); }
        /// <summary>
        /// The only flag whose fallback in Get is true, so downloading is allowed until something
        /// sets it false.
        /// </summary>
        public bool CanDownload { get => Get(true); set => Set(value); }
        public long BytesDownloaded { get => Get(0L); set => Set(value); }
        public long BytesUploaded { get => Get(0L); set => Set(value); }

        /// <summary>
        /// Excluded from JSON, like the commands and brushes below, which are UI objects rather
        /// than attachment data.
        /// </summary>
        [JsonIgnore]
        public AttachmentDownloadProgress DownloadProgress { get => Get<AttachmentDownloadProgress>(null); set => Set(value); }

        [JsonIgnore]
        public ICommand DownloadCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand DownloadOriginalCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand OpenAttachmentCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand OpenLocationCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand SaveInOutlookCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand ShowPreviewCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand RemoveCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand DeadlineCommand { get => Get<ICommand>(); set => Set(value); }
        [JsonIgnore]
        public ICommand EsigDesignCommand { get => Get<ICommand>(); set => Set(value); }

        /// <summary>The kind of attachment in the web app's addresses: "a" for a file, "d" for a document to sign.</summary>
        protected virtual string AttachmentUriType { get { return "a"; } }

        /// <summary>The web app's preview of this attachment, opened with the given session.</summary>
        public string GetPreviewUri(string session)
        {
            // TrimEnd drops trailing slashes, so base "srv/" and base "srv" both give
            // "srv/#/preview/a/<guid>?session=s". A null ServiceUrl yields an address starting
            // "/#/". The session is inserted as given, with no URL encoding.
            return $"{ServiceUrl?.TrimEnd('/')}/#/preview/{AttachmentUriType}/{AttachmentGuid:D}?session={session}";
        }

        /// <summary>The web app's review-and-sign view; a download token unlocks eyes-only and confidential documents.</summary>
        public string GetPreviewUri65(string session, bool withDLToken, string dlToken = null)
        {
            var uri = $"{ServiceUrl?.TrimEnd('/')}/#/review/{AttachmentUriType}/{AttachmentGuid:D}?session={session}";
            // The download token is appended only when withDLToken is true and the token is
            // non-empty. Otherwise the plain review address comes back.
            return withDLToken && !string.IsNullOrEmpty(dlToken) ? uri + "&downloadToken=" + dlToken : uri;
        }

        /// <summary>The web app's designer of signature fields for this document of the message.</summary>
        public string GetEsigDesignUri(string serviceUrl, Guid messageGuid, Guid session)
        {
            // Unlike the two preview addresses, this uses the service URL and message GUID passed
            // in rather than the attachment's own ServiceUrl and MessageGuid. It also has no
            // attachment-type segment.
            return $"{serviceUrl?.TrimEnd('/')}/#/design/{messageGuid:D}/{AttachmentGuid:D}?session={session:D}";
        }

        [JsonIgnore]
        public virtual Brush ForegroundColour { get => Get<Brush>(null) ?? NormalForeground; set => Set(value); }
        [JsonIgnore]
        public virtual Brush BackgroundColour { get => Get<Brush>(null) ?? NormalAttachmentBackground; set => Set(value); }

        /// <summary>
        /// Every read builds and freezes a new brush. Freezing makes it read-only and usable from
        /// threads other than the one that created it.
        /// </summary>
        protected static Brush NormalForeground => Frozen(0x44, 0x44, 0x44);
        protected static Brush NormalAttachmentBackground => Frozen(0xF4, 0xF4, 0xF4);
        protected static Brush RecalledBackground => Frozen(0xE0, 0xE0, 0xE0);
        protected static Brush DeletedBackground => Frozen(0xE0, 0xE0, 0xE0);
        protected static Brush ExpiredBackground => Frozen(0xEB, 0xEB, 0xEB);
        /// <summary>
        /// Declined and deadline-passed share the same colour, as do recalled and deleted, so the
        /// background alone cannot tell those states apart.
        /// </summary>
        protected static Brush DeclinedBackground => Frozen(0xF8, 0xD7, 0xDA);
        protected static Brush SignedBackground => Frozen(0xD4, 0xED, 0xDA);
        protected static Brush DeadlinePassedBackground => Frozen(0xF8, 0xD7, 0xDA);
        protected static Brush DeadlineBackground => Frozen(0xFF, 0xE8, 0xCC);
        protected static Brush SignatureRequiredBackground => Frozen(0xFF, 0xF3, 0xCD);

        private static Brush Frozen(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            // Freeze must happen before the brush is returned; once frozen, any attempt to change
            // it throws.
            brush.Freeze();
            return brush;
        }
    }
}
