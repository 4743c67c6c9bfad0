// Part of the stand-in for the secure messaging service: everything it knows, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    /// <summary>The error codes this service answers with.</summary>
    public static class ErrorCodes
    {
        public const int InvalidCredentials = 1;
        public const int EmailNotFound = 920;
        public const int InvalidGuid = 61;
        public const int InvalidRequest = 70;
        public const int AuthDataExpired = 800;
        public const int NoMoreChunks = 801;
        public const int AccountPending = 804;
        public const int SessionExpired = 811;
        public const int UserNotActive = 915;
        public const int NotRegistered = 30;
        public const int FyeoPasswordNeeded = 38;
        public const int ChallengeCodeNeeded = 44;
        public const int OneNewRecipientAtATime = 45;
        public const int NoFyeoPassword = 51;
        public const int TrackingOff = 910;
        public const int MessageRecalled = 942;
        public const int WrongPassword = 945;
    }

    public class User
    {
        public Guid Guid = Guid.NewGuid();
        public string Email;
        public string Password;
        public string FirstName;
        public string LastName;
        public bool Pending;
        /// <summary>Signs in through single sign-on (PublicGetSsoUser).</summary>
        public bool Sso;
        /// <summary>Has MFA switched on in its user settings.</summary>
        public bool Mfa;
        public DateTime RegistrationDate = DateTime.UtcNow;
        public List<string> Aliases = new List<string>();
        public int SettingsVersion = 1;

        public bool Owns(string email) =>
            string.Equals(Email, email, StringComparison.OrdinalIgnoreCase) || Aliases.Any(a => string.Equals(a, email, StringComparison.OrdinalIgnoreCase));
    }

    public class Session
    {
        public string Token;
        public User User;
        public DateTime Expires;
    }

    public class StoredAttachment
    {
        public Guid Guid = Guid.NewGuid();
        public Guid MessageGuid;
        public Guid? FolderGuid;
        public User Owner;
        public string FileName;
        public long TotalBytes;
        public long ChunkSize;
        public Dictionary<int, byte[]> Chunks = new Dictionary<int, byte[]>();
        public byte[] Data;

        /// <summary>A root folder is its own folder: it has no data, its files name it as their folder.</summary>
        public bool IsFolder => FolderGuid == Guid;

        public int ChunkCount => (int)Math.Max(1, (TotalBytes + ChunkSize - 1) / ChunkSize);
    }

    public partial class StoredMessage
    {
        public Guid Guid = Guid.NewGuid();
        public Guid ConversationGuid;
        public User Owner;
        public string Status = "Draft";
        public List<Guid> Attachments = new List<Guid>();
        /// <summary>The message as last saved (recipients, subject, body, options); null until SaveMessage.</summary>
        public SaveMessage Saved;
        /// <summary>When SendMessage sent it; null while it is a draft.</summary>
        public DateTime? SentOn;
        /// <summary>The eyes-only password given at pre-create or send; null when there is none.</summary>
        public string FyeoPassword;
        /// <summary>The x-sm-client-name of the program that sent it.</summary>
        public string SentFromClient;
        public List<Extension> Extensions = new List<Extension>();
        /// <summary>Challenge-response codes of invited recipients, by address.</summary>
        public Dictionary<string, string> ChallengeCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The message's e-signature documents (attachment guid) and their deadlines.</summary>
        public Dictionary<Guid, DateTime?> ESignatureDeadlines = new Dictionary<Guid, DateTime?>();
        /// <summary>Signature fields placed on each e-signature document in the design step.</summary>
        public Dictionary<Guid, List<SignatureDraft>> DraftSignatures = new Dictionary<Guid, List<SignatureDraft>>();
        /// <summary>The guid of each signer's signature on each e-signature document: (attachment guid, signer) to guid.</summary>
        public Dictionary<Tuple<Guid, string>, Guid> SignatureGuids = new Dictionary<Tuple<Guid, string>, Guid>();
    }

    /// <summary>
    /// Users, sessions and tokens, the portal and its settings, messages and attachments. Callers
    /// lock on the state itself.
    /// </summary>
    public partial class ServiceState
    {
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Session> authTokens = new Dictionary<string, Session>();

        public ServiceState(Guid portalGuid)
        {
            PortalGuid = portalGuid;
            ServiceSettings = new GetServiceSettingsResponse
            {
                ServiceName = "Secure Messaging",
                ProductType = ProductTypeEnum.SLF,
                DefaultSecureSettings = new DefaultSecureSettings { DefaultSecure = "Disabled" }
            };
            // Every feature is listed, switched off until a setting switches it on.
            foreach (var feature in typeof(GetServiceSettingsResponse).GetProperties().Where(p => typeof(BoolFeature).IsAssignableFrom(p.PropertyType)))
                feature.SetValue(ServiceSettings, Activator.CreateInstance(feature.PropertyType), null);
        }

        public Guid PortalGuid { get; private set; }
        public string BaseUrl { get; set; }
        public List<User> Users { get; } = new List<User>();
        public Dictionary<Guid, StoredMessage> Messages { get; } = new Dictionary<Guid, StoredMessage>();
        public Dictionary<Guid, StoredAttachment> Attachments { get; } = new Dictionary<Guid, StoredAttachment>();
        public GetServiceSettingsResponse ServiceSettings { get; private set; }
        public List<string> FeatureFlags { get; } = new List<string>();
        public int ServiceSettingsVersion { get; private set; } = 1;
        public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromMinutes(30);
        public long ChunkSize { get; set; } = 512 * 1024;

        public User FindUser(string email) => Users.FirstOrDefault(u => u.Owns(email));

        public User AddUser(string email, string password, bool pending = false)
        {
            var user = new User { Email = email.ToLowerInvariant(), Password = password, Pending = pending };
            Users.Add(user);
            return user;
        }

        public Session OpenSession(User user)
        {
            var session = new Session { Token = Guid.NewGuid().ToString("D"), User = user, Expires = DateTime.UtcNow + SessionLifetime };
            sessions[session.Token] = session;
            return session;
        }

        /// <summary>The live session with this token; null when there is none or it expired.</summary>
        public Session FindSession(string token)
        {
            return token != null && sessions.TryGetValue(token, out var session) && session.Expires > DateTime.UtcNow ? session : null;
        }

        public void RequireSession(Session session, string token)
        {
            if (session == null)
                throw new ServiceError(ErrorCodes.SessionExpired, string.IsNullOrEmpty(token) ? "No session." : "Session expired.");
        }

        /// <summary>A pending account has not completed its registration yet.</summary>
        public void RequireActive(Session session)
        {
            if (session.User.Pending)
                throw new ServiceError(ErrorCodes.UserNotActive, "The user has not logged in yet.");
        }

        public string IssueAuthToken(User user, int days)
        {
            var token = Guid.NewGuid().ToString("N");
            authTokens[token] = new Session { Token = token, User = user, Expires = DateTime.UtcNow.AddDays(days > 0 ? days : 14) };
            return token;
        }

        public User RedeemAuthToken(string token)
        {
            return token != null && authTokens.TryGetValue(token, out var auth) && auth.Expires > DateTime.UtcNow ? auth.User : null;
        }

        /// <summary>
        /// Sets one service setting by its name; a BoolFeature takes "true" or "false", a list a
        /// comma-separated text. The settings version goes up, so clients fetch them again.
        /// </summary>
        public void SetServiceSetting(string name, string value)
        {
            var property = typeof(GetServiceSettingsResponse).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new ArgumentException("No service setting " + name);
            if (typeof(BoolFeature).IsAssignableFrom(property.PropertyType))
            {
                var feature = (BoolFeature)Activator.CreateInstance(property.PropertyType);
                feature.Enabled = bool.Parse(value);
                property.SetValue(ServiceSettings, feature, null);
            }
            else if (property.PropertyType == typeof(List<string>))
                property.SetValue(ServiceSettings, value.Split(',').Select(v => v.Trim()).ToList(), null);
            else
                ServiceHost.SetValue(ServiceSettings, property.Name, value);
            ServiceSettingsVersion++;
        }

        public StoredMessage OwnMessage(Session session, Guid messageGuid)
        {
            if (Messages.TryGetValue(messageGuid, out var message) && message.Owner == session.User)
                return message;
            throw new ServiceError(ErrorCodes.InvalidGuid, "No message " + messageGuid + ".");
        }

        /// <summary>An attachment its owner, or a reader of any unrecalled message that lists it, may read.</summary>
        public StoredAttachment VisibleAttachment(Session session, Guid attachmentGuid)
        {
            if (Attachments.TryGetValue(attachmentGuid, out var attachment) && (attachment.Owner == session.User
                || Messages.Values.Any(m => m.Attachments.Contains(attachmentGuid) && m.Status != "Recalled" && CanRead(session.User, m))))
                return attachment;
            throw new ServiceError(ErrorCodes.InvalidGuid, "No attachment " + attachmentGuid + ".");
        }

        /// <summary>An attachment of the session's own user, the only one who may change it.</summary>
        public StoredAttachment OwnAttachment(Session session, Guid attachmentGuid)
        {
            if (Attachments.TryGetValue(attachmentGuid, out var attachment) && attachment.Owner == session.User)
                return attachment;
            throw new ServiceError(ErrorCodes.InvalidGuid, "No attachment " + attachmentGuid + ".");
        }
    }
}
