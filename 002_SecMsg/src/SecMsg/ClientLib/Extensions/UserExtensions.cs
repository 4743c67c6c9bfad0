/*
 * Finds the session user's service id by comparing the session email, ignoring case, with each
 * contact's primary address and aliases.
 */
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SecMsg.ClientLib.Extensions
{
    public static class UserExtensions
    {
        // Get current user info
        public static async Task<Guid?> GetCurrentUserServiceGuid(this Session session)
        {
            // The first matching contact wins; if none matches, the null-conditional operator
            // yields null.
            return (await session.GetContacts(CancellationToken.None, false))
                .Where(c => string.Compare(c.EmailAddress, session.Email, StringComparison.OrdinalIgnoreCase) == 0 ||
                       c.EmailAliases.Any(a => string.Compare(a.EmailAddress, session.Email, StringComparison.OrdinalIgnoreCase) == 0))
                .FirstOrDefault()?.UserServiceGuid;
        }
    }
}
