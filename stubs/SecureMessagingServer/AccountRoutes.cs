// Part of the stand-in for the secure messaging service and its directory service: sign-in,
// sessions and tokens, registration, settings, aliases, contacts and the directory lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    public static class AccountRoutes
    {
        const int ContactsPageSize = 50;

        public static void Register(ServiceHost host)
        {
            var state = host.State;

            host.Handle<Ping>(r => new PingResponse { Build = ServiceHost.MessageApiVersion, Version = 6, MinSupportedVersion = 6 }, true);

            host.Handle<Login>(r =>
            {
                var login = (Login)r.Dto;
                lock (state)
                {
                    var user = state.FindUser(login.Username ?? "");
                    if (user == null)
                        throw new ServiceError(ErrorCodes.EmailNotFound, "No account for " + login.Username + ".");
                    if (user.Password != login.Password)
                        throw new ServiceError(ErrorCodes.InvalidCredentials, "Invalid user name or password.");
                    r.Session = state.OpenSession(user);
                    return new LoginResponse { SessionToken = r.Session.Token };
                }
            }, true);

            host.Handle<Authenticate>(r =>
            {
                lock (state)
                {
                    var user = state.RedeemAuthToken(((Authenticate)r.Dto).AuthenticationToken)
                        ?? throw new ServiceError(ErrorCodes.AuthDataExpired, "Authentication token is not valid or has expired.");
                    r.Session = state.OpenSession(user);
                    return new AuthenticateResponse { SessionToken = r.Session.Token };
                }
            }, true);

            host.Handle<GetNewAuthenticationToken>(r =>
            {
                lock (state)
                    return new GetNewAuthenticationTokenResponse { AuthenticationToken = state.IssueAuthToken(r.Session.User, ((GetNewAuthenticationToken)r.Dto).AuthenticationTokenMaxDays) };
            });

            host.Handle<RegisterUser>(r =>
            {
                var register = (RegisterUser)r.Dto;
                lock (state)
                {
                    var existing = state.FindUser(register.EmailAddress ?? "");
                    if (existing != null && existing.Pending)
                        throw new ServiceError(ErrorCodes.AccountPending, "The account is waiting for its confirmation.");
                    if (existing != null)
                        throw new ServiceError(ErrorCodes.InvalidRequest, "The user is already registered.");
                    if (string.IsNullOrEmpty(register.EmailAddress) || string.IsNullOrEmpty(register.Password))
                        throw new ServiceError(ErrorCodes.InvalidRequest, "E-mail address and password are required.");
                    var user = state.AddUser(register.EmailAddress, register.Password, pending: true);
                    user.FirstName = register.FirstName;
                    user.LastName = register.LastName;
                    state.IssueRegistrationToken(user);
                    r.Session = state.OpenSession(user);
                    return new RegisterUserResponse { SessionToken = r.Session.Token };
                }
            }, true);

            host.Handle<GetServiceSettings>(r =>
            {
                lock (state)
                    return state.ServiceSettings;
            });

            host.Handle<GetServicePublicSettings>(r =>
            {
                lock (state)
                    return new GetServicePublicSettingsResponse { FeatureFlags = state.FeatureFlags.ToList() };
            }, true);

            host.Handle<GetUserSettings>(r =>
            {
                lock (state)
                {
                    state.RequireActive(r.Session);
                    var user = r.Session.User;
                    return new GetUserSettingsResponse
                    {
                        EmailAddress = user.Email,
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        State = "Active",
                        RegistrationDate = user.RegistrationDate,
                        EnableMfa = user.Mfa
                    };
                }
            });

            host.Handle<GetUserAliases>(r =>
            {
                lock (state)
                {
                    state.RequireActive(r.Session);
                    return new GetUserAliasesResponse { Results = r.Session.User.Aliases.Select(a => new EmailAlias { EmailAddress = a }).ToList() };
                }
            });

            host.Handle<GetUserContacts>(r =>
            {
                lock (state)
                {
                    state.RequireActive(r.Session);
                    // The caller, then the users the caller has sent messages to.
                    var contacts = new[] { r.Session.User }.Concat(state.Messages.Values.Where(m => m.Owner == r.Session.User && m.SentOn.HasValue)
                        .SelectMany(m => m.Saved.To.Concat(m.Saved.Cc).Concat(m.Saved.Bcc)).Select(state.FindUser).Where(u => u != null)).Distinct()
                        .Select(u => new Contact { EmailAddress = u.Email, UserServiceGuid = u.Guid, EmailAliases = u.Aliases.Select(a => new EmailAlias { EmailAddress = a }).ToList() })
                        .ToList();
                    var totalPages = Math.Max(1, (contacts.Count + ContactsPageSize - 1) / ContactsPageSize);
                    var page = ((GetUserContacts)r.Dto).Page ?? 1;
                    if (page < 1 || page > totalPages)
                        throw new ServiceError(ErrorCodes.InvalidRequest, "No page " + page + ".");
                    return new GetUserContactsResponse
                    {
                        Results = contacts.Skip((page - 1) * ContactsPageSize).Take(ContactsPageSize).ToList(),
                        CurrentPage = page,
                        TotalPages = totalPages
                    };
                }
            });

            // The directory: the portal's services are all this server.
            host.Handle<PublicGetService>(r =>
            {
                lock (state)
                {
                    if (((PublicGetService)r.Dto).ServiceGuid != state.PortalGuid)
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such service.");
                    var info = new PublicGetServiceResponse { ServiceName = state.ServiceSettings.ServiceName, ServiceStatus = ServiceStatus.Active, SSOEnabled = false };
                    foreach (ServiceUrlType kind in Enum.GetValues(typeof(ServiceUrlType)))
                        info.Urls[kind] = state.BaseUrl;
                    return info;
                }
            }, true);

            // An SSO user signs in through the identity proxy, which is this server too; anyone else
            // gets an empty answer, meaning no single sign-on.
            host.Handle<PublicGetSsoUser>(r =>
            {
                var request = (PublicGetSsoUser)r.Dto;
                lock (state)
                {
                    if (request.ServiceGuid != state.PortalGuid)
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such service.");
                    var response = new PublicGetSsoUserResponse();
                    if (state.FindUser(request.EmailAddress ?? "")?.Sso == true)
                        response.Results.Add(new SsoUser { SsoEnabled = true, SsoProxyUrl = state.BaseUrl });
                    return response;
                }
            }, true);
        }
    }
}
