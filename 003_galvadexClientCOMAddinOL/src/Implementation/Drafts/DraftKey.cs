/*
 * Stores a compose key as a text user property on an Outlook mail item and uses it to find saved
 * compose state in the account's session. DraftKey writes itself into the draft or sent property
 * with ToString, and FromMessage reads it back. LoadDraft pairs the key with a binding and looks
 * the key up in that binding's session, which yields a SecureMessageDraftInfo. RemoveDraft runs
 * the same lookup, then deletes the session entry and the property. SecureMessageDraftInfo copies
 * options, panel states and attachment lists out of a SecureMessageViewModel in Extract and back
 * into one in Insert.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using System;
using System.Linq;
using OlApi = Microsoft.Office.Interop.Outlook;
using ToolbarViewModels = torvelia.Client.ToolbarUi.ViewModels;

namespace galvadex.Client.COMAddin.OL.Implementation.Drafts
{
	/// <summary>
	/// Identifies a draft either by the service message guid or by a local key, and Equals compares
	/// on whichever of the two both sides carry.
	/// </summary>
	public class DraftKey
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Property name used for drafts; the sent name below is used instead whenever isSentItem
		/// is true.
		/// </summary>
		const string DraftUserPropName = "secMsgDraftKey";
		const string SentUserPropName = "secMsgSentKey";

		/// <summary>
		/// The compose key for new messages. It's a guid.
		/// </summary>
		public string Key { get; private set; }

		/// <summary>
		/// Filled only when the stored text starts with neither prefix, and written only when
		/// MessageGuid and ServiceGuid are both empty.
		/// </summary>
		public string ActivationGuid { get; private set; }
		/// <summary>
		/// Portal guid text. LoadDraft parses it with TryParse to find a binding when the message
		/// has none, while RemoveDraft parses it with Guid.Parse.
		/// </summary>
		public string ServiceGuid { get; private set; }

		/// <summary>
		/// The user's email address.
		/// </summary>
		public string EmailAddress { get; private set; }

		/// <summary>
		/// The guid of the message created inside the service. We keep this
		/// guid so we can recognize drafts/sends in the service after a
		/// logout/login or close/resume of the application.
		/// </summary>
		public string MessageGuid { get; private set; }

		public DraftKey() { }
		/// <summary>
		/// When messageGuid is default(Guid), a fresh random Key is made and MessageGuid stays
		/// null. Otherwise only MessageGuid is set and Key stays null, so ToString and Equals later
		/// pick the matching form.
		/// </summary>
		public DraftKey(Guid messageGuid, string serviceGuid, string accountEmailAddress)
		{
			if (messageGuid == default(Guid))
			{
				Key = Guid.NewGuid().ToString();
				MessageGuid = null;
			}
			else
			{
				MessageGuid = messageGuid.ToString();
			}
			ServiceGuid = serviceGuid;
			EmailAddress = accountEmailAddress;
		}

		/// <summary>
		/// Pushes the service guid into the compose view model only when one is known; otherwise
		/// the model's own guid is left as it is.
		/// </summary>
		internal void Insert(SecureMessageViewModel message)
		{
			if (!string.IsNullOrEmpty(MessageGuid))
			{
				message.NewMessageDetails.MessageGuid = Guid.Parse(MessageGuid);
			}
		}

		/// <summary>
		/// Parses the property text written by ToString. Returns null when the lookup yields no
		/// property or when any step throws, including text with fewer '|' parts than the chosen
		/// form reads.
		/// </summary>
		public static DraftKey FromMessage(SecureMessageViewModel message, bool isSentItem)
		{
			var userPropName = isSentItem ? SentUserPropName : DraftUserPropName;
			using (var container = new CComContainer())
			{
				try
				{
					var mailItem = message.GetMailItem(container);
					var userProps = container.Add(mailItem.UserProperties, nameof(FromMessage));
					var userProp = container.Add(userProps[userPropName], nameof(FromMessage));
					if (userProp == null) return null;

					// Example: "ksek1|s1|e1" splits into three parts, and the "kse" branch gives
					// Key "k1", ServiceGuid "s1" and EmailAddress "e1".
					var blob = (userProp.Value as string).Split('|');
					// The prefix checks mirror ToString: "mse" marks a service message guid and
					// "kse" marks a local key stored with a service guid.
					if (blob[0].StartsWith("mse"))
					{
						return new DraftKey()
						{
							MessageGuid = blob[0].Substring("mse".Length),
							ServiceGuid = blob[1],
							EmailAddress = blob[2]
						};
					}
					else if (blob[0].StartsWith("kse"))
					{
						return new DraftKey()
						{
							Key = blob[0].Substring("kse".Length),
							ServiceGuid = blob[1],
							EmailAddress = blob[2]
						};
					}
					else
					{
						// Any other text is read as ActivationGuid|Key, the third form ToString
						// writes.
						return new DraftKey()
						{
							Key = blob[1],
							ActivationGuid = blob[0]
						};
					}
				}
				catch (Exception e)
				{
					logger.Error(e);
					return null;
				}
			}
		}

		/// <summary>
		/// Writes ToString into the draft or sent property, first creating it as a text property
		/// when the lookup yields null. Returns false after logging if any step throws. With
		/// saveChanges false, the item is changed but not saved.
		/// </summary>
		public bool ToMailItem(OlApi._MailItem mailItem, bool isSentItem = false, bool saveChanges = true)
		{
			using (var container = new CComContainer())
			{
				try
				{
					var userPropName = isSentItem ? SentUserPropName : DraftUserPropName;
					var userProps = container.Add(mailItem.UserProperties, nameof(ToMailItem));
					var userProp = container.Add(userProps[userPropName], nameof(ToMailItem));
					if (userProp == null)
					{
						userProp = container.Add(userProps.Add(userPropName, OlUserPropertyType.olText,
							false, System.Type.Missing), nameof(ToMailItem));
					}
					userProp.Value = this.ToString();
					if (saveChanges)
					{
						mailItem.Save();
					}
					return true;
				}
				catch (Exception e)
				{
					logger.Error(e);
					return false;
				}
			}
		}

		/// <summary>
		/// The form depends on which values are set: MessageGuid comes first, then ServiceGuid, and
		/// otherwise ActivationGuid|Key. FromMessage tells the forms apart by the mse and kse
		/// prefixes.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(MessageGuid))
			{
				return $"mse{MessageGuid}|{ServiceGuid}|{EmailAddress}";
			}
			if (!string.IsNullOrEmpty(ServiceGuid))
			{
				return $"kse{Key}|{ServiceGuid}|{EmailAddress}";
			}
			return $"{ActivationGuid}|{Key}";
		}

		/// <summary>
		/// Loads the draft with LoadDraft. Only when both the key and the saved info are present
		/// does it remove the session entry, delete the property and save the mail item. Returns
		/// the LoadDraft result, or null when no binding matches.
		/// </summary>
		public static Tuple<DraftKey, SecureMessageDraftInfo> RemoveDraft(SecureMessageViewModel message, bool isSentItem)
		{
			var draft = LoadDraft(message, isSentItem);
			if (draft != null && draft.Item2 != null && draft.Item1 != null)
			{
				var serviceGuid = draft.Item1.ServiceGuid;
				var userEmailAddress = draft.Item1.EmailAddress;
				// The message's own binding is preferred. Otherwise the bindings for the stored
				// portal guid are searched for the stored email, compared through ToLower on both
				// sides.
				var binding = message.PenInfo?.Binding ??
					SecureAccountBinding
						.FromPortalGuid(Guid.Parse(serviceGuid))
						.FirstOrDefault(b => b.PortalUser.ToLower() == userEmailAddress.ToLower());
				if (binding == null)
				{
					logger.Info($"Can't find binding with service guid: {serviceGuid} and email {userEmailAddress}.");
					return null;
				}

				var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
				// The session entry is removed before the mail item is touched, so it stays
				// removed even if the property update below throws.
				session.Remove<DraftKey, SecureMessageDraftInfo>(draft.Item1);
				using (var container = new CComContainer())
				{
					var mailItem = message.GetMailItem(container);
					var userPropName = isSentItem ? SentUserPropName : DraftUserPropName;
					var userProps = container.Add(mailItem.UserProperties, nameof(RemoveDraft));
					var userProp = container.Add(userProps[userPropName], nameof(RemoveDraft));
					userProp?.Delete();
					mailItem.Save();
				}
			}
			return draft;
		}

		/// <summary>
		/// Returns null only when the item carries no readable key. Otherwise it returns a tuple
		/// whose second item is null when no binding is found or the session yields nothing for the
		/// key.
		/// </summary>
		public static Tuple<DraftKey, SecureMessageDraftInfo> LoadDraft(SecureMessageViewModel message, bool isSentItem)
		{
			var key = FromMessage(message, isSentItem);
			if (key == null)
			{
				return null;
			}

			Guid portalGuid = Guid.Empty;
			SecureAccountBinding binding = message.PenInfo?.Binding as SecureAccountBinding;
			// The binding is looked up by stored email and portal guid only when the message has
			// no binding and the stored service guid parses. In every other case portalGuid stays
			// empty for the log line below.
			if (binding == null && !string.IsNullOrEmpty(key.ServiceGuid) && Guid.TryParse(key.ServiceGuid, out portalGuid))
				binding = SecureAccountBinding.FromUserAndPortalGuid(key.EmailAddress, portalGuid) as SecureAccountBinding;

			if (binding == null)
			{
				logger.Info($"Can't load draft. Can't finding binding ({key.EmailAddress}/{portalGuid})");
				return Tuple.Create<DraftKey, SecureMessageDraftInfo>(key, null);
			}

			var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
			SecureMessageDraftInfo draftInfo = null;
			// The key read from the mail item is used as the session lookup key.
			if (session.TryGet(key, out draftInfo))
			{
				return Tuple.Create(key, draftInfo);
			}
			return Tuple.Create<DraftKey, SecureMessageDraftInfo>(key, null);
		}

		/// <summary>
		/// A message counts as a draft when its draft property parses, so a malformed value reads
		/// as not a draft.
		/// </summary>
		internal static bool IsDraft(SecureMessageViewModel message)
		{
			return DraftKey.FromMessage(message, false) != null;
		}

		internal static bool IsSent(SecureMessageViewModel message)
		{
			return DraftKey.FromMessage(message, true) != null;
		}

		/// <summary>
		/// Example: a key with MessageGuid "m1" and no Key compared with a key with Key "k1" and no
		/// MessageGuid is not equal, because neither field is set on both sides.
		/// </summary>
		public override bool Equals(object obj)
		{
			var key = obj as DraftKey;
			if (key == null)
			{
				return false;
			}

			// We first compare the message guids because there can be a case where this DraftKey object is 
			// deserialised from the toolbarkeys string (outlook message property and is missing the Key). 
			if (!string.IsNullOrEmpty(this.MessageGuid) && !string.IsNullOrEmpty(key.MessageGuid))
			{
				return this.MessageGuid == key.MessageGuid;
			}

			if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(key.Key))
			{
				return Key == key.Key;
			}
			// When no field is set on both sides, the result is false, even for two instances
			// whose fields are all empty.
			return false;
		}
	}

	/// <summary>
	/// Snapshot of a compose window's options, panel states and attachment lists, filled by Extract
	/// and replayed into a view model by Insert.
	/// </summary>
	public class SecureMessageDraftInfo
	{

		private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The three lists start empty because Extract and Insert use them without null checks.
		/// </summary>
		public SecureMessageDraftInfo(Guid parentMessageGuid)
		{
			ParentMessageGuid = parentMessageGuid;
			Attachments = new System.Collections.Generic.List<Attachment>();
			ESigDocuments = new System.Collections.Generic.List<Attachment>();
			Folders = new System.Collections.Generic.List<Attachment>();
		}

		/// <summary>
		/// One shape serves plain attachments, e-signature documents and folders; ServiceUrl is
		/// read and written only for e-signature documents.
		/// </summary>
		public class Attachment
		{
			public string BindingKey { get; set; }
			public Guid AttachmentGuid { get; set; }
			public string DisplayName { get; set; }
			public string FullPath { get; set; }
			public long Size { get; set; }
			public bool IsIncluded { get; set; }
			public bool IsLinked { get; set; }
			public Guid MessageGuid { get; set; }
			public string OutlookMailItemId { get; set; }
			public string Status { get; set; }

			public string ServiceUrl { get; set; }
		}

		public Guid ParentMessageGuid { get; set; }
		public Guid MessageGuid { get; set; }

		public bool AllowForward { get; set; }
		public bool AllowReply { get; set; }
		public bool AllowReplyAll { get; set; }
		public bool AllowMessageRecall { get; set; }
		public bool IsFyeo { get; set; }
		public bool IsConfidential { get; set; }
		public bool AllowTracking { get; set; }
		public bool ShareTracking { get; set; }
		public DateTime? Expiry { get; set; }
		public string ActivationGuid { get; set; }
		public string PortalUser { get; set; }
		public Guid PortalGuid { get; set; }
		public System.Collections.Generic.List<Attachment> Attachments { get; set; }
		public System.Collections.Generic.List<Attachment> ESigDocuments { get; set; }
		public System.Collections.Generic.List<Attachment> Folders { get; set; }
		public DraftKey Key { get; set; }
		public bool IsDetailsExpanded { get; set; }
		public bool IsTrackingExpanded { get; set; }
		public bool IsAttachmentsExpanded { get; set; }
		public bool IsEsignatureDocsExpanded { get; set; }
		public bool IsFoldersExpanded { get; set; }
		public bool IsESOExpanded { get; set; }
		public ToolbarViewModels.SecureMessageModuleState EsigDocumentsState { get; set; }
		public ToolbarViewModels.SecureMessageModuleState FoldersState { get; set; }
		public ToolbarViewModels.NewMessageDetailsViewModel.MessageAction Action { get; set; }

		/// <summary>
		/// Restores the snapshot into a view model: it picks a binding, sets PenInfo, then copies
		/// options, panel states and the three lists.
		/// </summary>
		public async System.Threading.Tasks.Task Insert(SecureMessageViewModel m, SecureMessagingClient client)
		{
			SecureAccountBinding binding = null;
			// The portal guid and portal user match is tried only when a portal user was saved. If
			// none was saved, or the match finds nothing, the activation guid decides.
			if (!string.IsNullOrEmpty(this.PortalUser))
			{
				binding = SecureAccountBinding.All.FirstOrDefault(b => b.PortalGuid == this.PortalGuid && b.PortalUser == this.PortalUser);
			}

			if (binding == null)
			{
				binding = SecureAccountBinding.All.FirstOrDefault(b => b.ActivationGuid == this.ActivationGuid);
			}

			// When activations are listed, the one matching the binding's user and portal guid (in
			// "D" format) is chosen, or else the first one.
			if (m.UserActivations != null && m.UserActivations.Any())
			{
				m.PenInfo = m.UserActivations.FirstOrDefault(p => p.AccountEmailAddress == binding.PortalUser && p.PenGuid == binding.PortalGuid.ToString("D")) ?? m.UserActivations.First();
				m.CanUserChangeActivation = true;
			}
			else
			{
				// Without activations, PenInfo is built on the UI thread, and portal info is then
				// fetched while sending is locked.
				await AddinModule.CurrentInstance.Runner.RunInUIThreadAsync(() =>
				{
					m.PenInfo = new PenInformation()
					{
						AccountEmailAddress = binding.PortalUser,
						PenGuid = binding.PortalGuid.ToString("D"),
						Binding = binding
					};
				});

				var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
				using (m.LockSend())
					await PortalInformationRetriever.RetrievePortalInfo(m.PenInfo, client, binding, session, m.Token);
				m.CanUserChangeActivation = false;
				m.CanUserModifyOptions = this.CanUserModifyOptions;
			}

			// An empty saved guid keeps the model's current MessageGuid and only logs a warning.
			if (this.MessageGuid != default(Guid))
			{
				m.NewMessageDetails.MessageGuid = this.MessageGuid;
			}
			else
			{
				_logger.Warn($"SecureMessageDraftInfo.Insert: empty MessageGuid :: m.NewMessageDetails.MessageGuid: '{m.NewMessageDetails.MessageGuid}'");
			}

			// These saved flags overwrite the values set in either branch above, so the model ends
			// with the snapshot's flags.
			m.CanUserChangeActivation = this.CanUserChangeActivation;
			m.CanUserModifyOptions = this.CanUserModifyOptions;
			m.Options.AllowForward = this.AllowForward;
			m.Options.ExpiryDate = this.Expiry;
			// IsExpirySet mirrors Extract, which stores Expiry as null when no expiry was set.
			m.Options.IsExpirySet = this.Expiry.HasValue;
			m.Options.AllowReply = this.AllowReply;
			m.Options.AllowReplyAll = this.AllowReplyAll;
			m.Options.AllowMessageRecall = this.AllowMessageRecall;
			m.Options.IsConfidential = this.IsConfidential;
			m.Options.IsFYEO = this.IsFyeo;
			m.Options.AllowTracking = this.AllowTracking;
			m.Options.ShareTracking = this.ShareTracking;
			m.IsDetailsExpanded = this.IsDetailsExpanded;
			m.IsTrackingExpanded = this.IsTrackingExpanded;
			m.IsAttachmentsExpanded = this.IsAttachmentsExpanded;
			m.IsEsignatureDocsExpanded = this.IsEsignatureDocsExpanded;
			m.IsFoldersExpanded = this.IsFoldersExpanded;
			m.IsESOExpanded = this.IsESOExpanded;
			m.EsigDocumentsState = this.EsigDocumentsState;
			m.FoldersState = this.FoldersState;
			// Restored items are marked IsCompose. The loops below assign commands to every item
			// in each model list, including any items that were already there.
			m.Attachments.AddRange(
				Attachments.Select(att =>
					new torvelia.Client.ToolbarUi.MailAttachment()
					{
						BindingKey = att.BindingKey,
						AttachmentGuid = att.AttachmentGuid,
						IsLinked = att.IsLinked,
						IsIncluded = att.IsIncluded,
						IsCompose = true,
						OutlookMailItemId = att.OutlookMailItemId,
						MessageGuid = att.MessageGuid,
						FullPath = att.FullPath,
						DisplayName = att.DisplayName,
						Status = att.Status,
						Size = att.Size
					}));

			foreach (var att in m.Attachments)
			{
				PelleMexVMFactory.AssignAttachmentCommands(m, att, null);
			}

			// ServiceUrl is passed to the e-signature constructor and is not copied for plain
			// attachments or folders.
			m.ESignatureDocuments.AddRange(
				ESigDocuments.Select(doc =>
					new ToolbarViewModels.ESignatureAttachmentViewModel(doc.ServiceUrl)
					{
						BindingKey = doc.BindingKey,
						AttachmentGuid = doc.AttachmentGuid,
						IsLinked = doc.IsLinked,
						IsIncluded = doc.IsIncluded,
						IsCompose = true,
						OutlookMailItemId = doc.OutlookMailItemId,
						MessageGuid = doc.MessageGuid,
						FullPath = doc.FullPath,
						DisplayName = doc.DisplayName,
						Status = doc.Status,
						Size = doc.Size
					})) ;

			foreach (var att in m.ESignatureDocuments)
			{
				PelleMexVMFactory.AssignAttachmentCommands(m, att, null);
			}

			m.Folders.AddRange(
				Folders.Select(folder =>
					new ToolbarViewModels.FolderAttachmentViewModel()
					{
						BindingKey = folder.BindingKey,
						AttachmentGuid = folder.AttachmentGuid,
						IsLinked = folder.IsLinked,
						IsIncluded = folder.IsIncluded,
						IsCompose = true,
						OutlookMailItemId = folder.OutlookMailItemId,
						MessageGuid = folder.MessageGuid,
						FullPath = folder.FullPath,
						DisplayName = folder.DisplayName,
						Status = folder.Status,
						Size = folder.Size
					}));


			foreach (var att in m.Folders)
			{
				PelleMexVMFactory.AssignAttachmentCommands(m, att, null);
			}

			m.NewMessageDetails.Action = this.Action;
			m.NewMessageDetails.ParentMessageGuid = ParentMessageGuid;

		}

		/// <summary>
		/// Copies the model's state into this snapshot. The lists are appended to, so a fresh
		/// instance keeps entries from being doubled.
		/// </summary>
		public void Extract(SecureMessageViewModel m)
		{
			this.AllowForward = m.Options.AllowForward;
			this.Expiry = m.Options.IsExpirySet ? m.Options.ExpiryDate : null;
			this.AllowReply = m.Options.AllowReply;
			this.AllowReplyAll = m.Options.AllowReplyAll;
			this.AllowMessageRecall = m.Options.AllowMessageRecall;
			this.IsConfidential = m.Options.IsConfidential;
			this.IsFyeo = m.Options.IsFYEO;
			this.AllowTracking = m.Options.AllowTracking;
			this.ShareTracking = m.Options.ShareTracking;
			this.IsDetailsExpanded = m.IsDetailsExpanded;
			this.IsTrackingExpanded = m.IsTrackingExpanded;
			this.IsAttachmentsExpanded = m.IsAttachmentsExpanded;
			this.IsFoldersExpanded = m.IsFoldersExpanded;
			this.IsEsignatureDocsExpanded = m.IsEsignatureDocsExpanded;
			this.IsESOExpanded = m.IsESOExpanded;
			this.EsigDocumentsState = m.EsigDocumentsState;
			this.FoldersState = m.FoldersState;
			Attachments.AddRange(m.Attachments.Select(matt => new Attachment()
			{
				BindingKey = matt.BindingKey,
				AttachmentGuid = matt.AttachmentGuid,
				IsLinked = matt.IsLinked,
				IsIncluded = matt.IsIncluded,
				OutlookMailItemId = matt.OutlookMailItemId,
				MessageGuid = matt.MessageGuid,
				FullPath = matt.FullPath,
				DisplayName = matt.DisplayName,
				Status = matt.Status,
				Size = matt.Size
			}));
			ESigDocuments.AddRange(m.ESignatureDocuments.Select(doc => new Attachment()
			{
				BindingKey = doc.BindingKey,
				AttachmentGuid = doc.AttachmentGuid,
				IsLinked = doc.IsLinked,
				IsIncluded = doc.IsIncluded,
				OutlookMailItemId = doc.OutlookMailItemId,
				MessageGuid = doc.MessageGuid,
				FullPath = doc.FullPath,
				DisplayName = doc.DisplayName,
				Status = doc.Status,
				Size = doc.Size,
				ServiceUrl = doc.ServiceUrl
			}));
			Folders.AddRange(m.Folders.Select(folder => new Attachment()
			{
				BindingKey = folder.BindingKey,
				AttachmentGuid = folder.AttachmentGuid,
				IsLinked = folder.IsLinked,
				IsIncluded = folder.IsIncluded,
				OutlookMailItemId = folder.OutlookMailItemId,
				MessageGuid = folder.MessageGuid,
				FullPath = folder.FullPath,
				DisplayName = folder.DisplayName,
				Status = folder.Status,
				Size = folder.Size
			}));
			// Without a binding, PortalGuid becomes Guid.Empty and PortalUser becomes null, which
			// makes Insert match by ActivationGuid instead.
			PortalGuid = m.Binding?.PortalGuid ?? Guid.Empty;
			PortalUser = m.Binding?.PortalUser;
			ParentMessageGuid = m.NewMessageDetails.ParentMessageGuid;

			// Logged before the overwrite below, so the line shows both the old and the new guid.
			_logger.Info($"SecureMessageDraftInfo.Extract: MessageGuid: '{MessageGuid}' :: m.NewMessageDetails.MessageGuid: '{m.NewMessageDetails.MessageGuid}'");
			MessageGuid = m.NewMessageDetails.MessageGuid;
			Action = m.NewMessageDetails.Action;
			this.CanUserModifyOptions = m.CanUserModifyOptions;
			this.CanUserChangeActivation = m.CanUserChangeActivation;
		}

		public bool CanUserModifyOptions { get; set; }
		public bool CanUserChangeActivation { get; set; }
	}
}
