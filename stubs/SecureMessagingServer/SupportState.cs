// Part of the stand-in for the secure messaging service: registration confirmations.
using System;
using System.Collections.Generic;

namespace SecureMessagingServer
{
    /// <summary>A registration confirmation e-mail the service sent.</summary>
    public class RegistrationMail
    {
        public string EmailAddress;
        public string Token;
        public DateTime Expires;
    }

    public partial class ServiceState
    {
        private readonly Dictionary<string, RegistrationMail> registrationTokens = new Dictionary<string, RegistrationMail>();

        /// <summary>The confirmation e-mails sent, oldest first.</summary>
        public List<RegistrationMail> RegistrationMails { get; } = new List<RegistrationMail>();

        public TimeSpan RegistrationTokenLifetime { get; } = TimeSpan.FromDays(7);

        /// <summary>Mails a pending user a new confirmation token.</summary>
        public string IssueRegistrationToken(User user)
        {
            var mail = new RegistrationMail { EmailAddress = user.Email, Token = Guid.NewGuid().ToString("N"), Expires = DateTime.UtcNow + RegistrationTokenLifetime };
            registrationTokens[mail.Token] = mail;
            RegistrationMails.Add(mail);
            return mail.Token;
        }

        /// <summary>
        /// Completes the registration of the token's user, who is then active; the token is used
        /// up. Null when the token is unknown, used or expired.
        /// </summary>
        public User RedeemRegistrationToken(string token)
        {
            if (token == null || !registrationTokens.TryGetValue(token, out var mail) || mail.Expires <= DateTime.UtcNow)
                return null;
            registrationTokens.Remove(token);
            var user = FindUser(mail.EmailAddress);
            if (user != null)
                user.Pending = false;
            return user;
        }
    }
}
