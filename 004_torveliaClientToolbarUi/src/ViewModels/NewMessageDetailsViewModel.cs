/*
 * Carries the details of a message being composed: recipients, subject, body, format, the action
 * that started it, and keys linking it to a parent message and a draft. It also holds a pending
 * PreCreate task with its cancellation source, and a private map from lower-cased email address to
 * display name.
 */
using torvelia.Client.ToolbarUi.Commands;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class NewMessageDetailsViewModel : ViewModelBase
    {
        public enum MessageAction { New, Reply, ReplyAll, Forward, NewBasic };

        private Dictionary<string, string> recipientNames = new Dictionary<string, string>();

        /// <summary>
        /// The recipient lists have private setters, so they are created here once and callers fill
        /// them in place.
        /// </summary>
        public NewMessageDetailsViewModel()
        {
            To  = new List<string>();
            Cc  = new List<string>();
            Bcc = new List<string>();
        }

        public Guid MessageGuid
        {
            get { return Get<Guid>(); }
            set { Set(value); }
        }

        public Guid ParentMessageGuid
        {
            get { return Get<Guid>(); }
            set { Set(value); }
        }

        /// <summary>
        /// JsonIgnore keeps the running task and its cancellation source out of JSON serialization
        /// of this model.
        /// </summary>
        [JsonIgnore]
		public Task<PreCreateMessageResponse> PreCreateTask { get; set; }

        [JsonIgnore]
		public CancellationTokenSource PreCreateCancellationTokenSource { get; set; }

        public List<string> To
        {
            get { return Get<List<string>>(); }
            private set { Set(value); }
        }

        public List<string> Cc
        {
            get { return Get<List<string>>(); }
            private set { Set(value); }
        }

        public List<string> Bcc
        {
            get { return Get<List<string>>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// The address is lower-cased before lookup, so case differences still match. An unknown
        /// address gives an empty string, and a null address throws because ToLower is called on
        /// it.
        /// </summary>
        public string GetName(string emailAddress)
        {
            string name = null;
            recipientNames.TryGetValue(emailAddress.ToLower(), out name);

            return name ?? string.Empty;
        }

        public void AddName(string emailAddress, string name) 
        {
            // Indexer assignment overwrites any name stored earlier for the same address, whatever
            // its case.
            recipientNames[emailAddress.ToLower()] = name;
        }

        public string Subject
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Body
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public NewMessageBodyFormat Format
        {
            get { return Get(NewMessageBodyFormat.Text); }
            set { Set(value); }
        }

        public MessageAction Action
        {
            get { return Get(MessageAction.New); }
            set { Set(value); }
        }

        public object DraftKey
        {
            get { return Get<object>(); }
            set { Set(value); }
        }
    }
}
