/*
 * Fetches a page of log entries from the access service and fills in a readable description for
 * any entry that arrived without one. GetAllAsync builds the request URI from the caller's
 * LogsOptions and the shared AccessServicesClient, then sends a GET. It deserializes the body into
 * a CollectionResponseResource of LogEntryResource and hands that page to
 * MapMissingDescriptionToKnownValue. The mapper edits the entries in place, keyed on each entry's
 * Type code, and returns the same page object. Callers therefore get the server's data with only
 * blank descriptions replaced.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations
{
    /// <summary>
    /// Holds only the client and a constant route and keeps no per-call state, so one instance can
    /// be reused for repeated GetAllAsync calls.
    /// </summary>
    public class Auth0LogsOperations
    {
        /// <summary>
        /// Relative route passed to RequestUri. There is no per-entry path here, so every request
        /// from this class queries this collection route.
        /// </summary>
        private const string Api = "api/v1/auth0logs";
        /// <summary>
        /// Passed to ConfiguredBy and RequestUri when building a request, and then used to send it.
        /// </summary>
        private readonly AccessServicesClient _client;

        /// <summary>
        /// No null check is made here, so a null client is not detected when the object is
        /// constructed.
        /// </summary>
        public Auth0LogsOperations(AccessServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Returns one deserialized page after its blank descriptions have been filled in. The
        /// configure callback sets values on LogsOptions, and the built options also carry the
        /// cancellation token used for the send.
        /// </summary>
        public async Task<CollectionResponseResource<LogEntryResource>> GetAllAsync(Action<LogsOptions> configure)
        {
            // The options must be built first because both the URI and the cancellation token are
            // read from them.
            var options = RequestOptions.ConfiguredBy(configure, _client);
            var uri = options.RequestUri(_client, Api);

            // A plain GET with no body, and the only request this class makes.
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            // SendAsync yields a task that ReadContentAsync consumes, so the awaited value is
            // already the typed page. ConfigureAwait(false) lets the continuation, including the
            // description mapping, run without returning to the caller's synchronization context.
            var page = await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<LogEntryResource>>().ConfigureAwait(false);
            // The mapping mutates entries of this page and returns the same object, so nothing is
            // copied before the page is returned.
            return MapMissingDescriptionToKnownValue(page);
        }

        /// <summary>
        /// Replaces a null, empty or whitespace-only Description with fixed English text chosen by
        /// the entry's Type code. Entries that already have text are left alone even when their
        /// Type is listed, so server wording always wins. The filter runs directly on items.Values,
        /// so neither the page nor its Values may be null.
        /// </summary>
        private CollectionResponseResource<LogEntryResource> MapMissingDescriptionToKnownValue(CollectionResponseResource<LogEntryResource> items)
        {
            // Where is lazy, but setting Description changes only a property of an entry and not
            // the collection, so the enumeration stays valid while entries are edited. Example: an
            // entry with Type "fp" and Description "  " passes the filter and becomes "Failed
            // Login (Incorrect Password)". An entry with Description "Wrong password" is skipped.
            foreach (var item in items.Values.Where(s => string.IsNullOrWhiteSpace(s.Description)))
            {
                // A string switch compares exactly and case-sensitively, so "FP" does not match
                // "fp". There is no default branch, so an unknown Type or a null Type matches
                // nothing and that entry's description stays blank.
                switch (item.Type) 
                { 
                    // The order of the cases does not affect results, because C# forbids duplicate
                    // case labels and every branch ends with break.
                    case "admin_update_launch":
                         item.Description = "Auth0 Update Launched";
                         break;
                    case "api_limit":
                         item.Description = "The maximum number of requests to the Authentication or Management APIs in given time has reached.";
                         break;
                    // cls and cs are separate codes with nearly identical text. Exact matching
                    // keeps them apart.
                    case "cls":
                         item.Description = "Passwordless login code/link has been sent";
                         break;
                    case "cs":
                         item.Description = "Passwordless login code has been sent";
                         break;
                    case "depnote":
                         item.Description = "Deprecation Notice";
                         break;
                    case "du":
                         item.Description = "User has been deleted";
                         break;
                    // The single-letter f code and the f-prefixed codes that follow map to failure
                    // descriptions: logins, password or profile changes, deletions and
                    // notifications.
                    case "f":
                         item.Description = "Failed Login";
                         break;
                    case "fapi":
                         item.Description = "Operation on API failed";
                         break;
                    case "fc":
                         item.Description = "Failed by Connector";
                         break;
                    case "fce":
                         item.Description = "Failed to change user email";
                         break;
                    case "fco":
                         item.Description = "Origin is not in the Allowed Origins list for the specified application";
                         break;
                    case "fcoa":
                         item.Description = "Failed cross-origin authentication";
                         break;
                    case "fcp":
                         item.Description = "Failed Change Password";
                         break;
                    case "fcph":
                         item.Description = "Failed Post Change Password Hook";
                         break;
                    case "fcpn":
                         item.Description = "Failed Change Phone Number";
                         break;
                    case "fcpr":
                         item.Description = "Failed Change Password Request";
                         break;
                    case "fcpro":
                         item.Description = "Failed to provision a AD/LDAP connector";
                         break;
                    case "fcu":
                         item.Description = "Failed to change username";
                         break;
                    case "fd":
                         item.Description = "Failed to generate delegation token";
                         break;
                    case "fdeac":
                         item.Description = "Failed to activate device.";
                         break;
                    case "fdeaz":
                         item.Description = "Device authorization request failed.";
                         break;
                    case "fdecc":
                         item.Description = "User did not confirm device.";
                         break;
                    case "fdu":
                         item.Description = "Failed User Deletion";
                         break;
                    // The fe...ft codes cover failed exchanges of codes, passwords or tokens for
                    // an Access Token. The se...ft codes further down are their successful
                    // counterparts with parallel wording.
                    case "feacft":
                         item.Description = "Failed to exchange authorization code for Access Token";
                         break;
                    case "feccft":
                         item.Description = "Failed exchange of Access Token for a Client Credentials Grant";
                         break;
                    case "fede":
                         item.Description = "Failed to exchange Device Code for Access Token";
                         break;
                    case "fens":
                         item.Description = "Failed exchange for Native Social Login";
                         break;
                    case "feoobft":
                         item.Description = "Failed exchange of Password and OOB Challenge for Access Token";
                         break;
                    case "feotpft":
                         item.Description = "Failed exchange of Password and OTP Challenge for Access Token";
                         break;
                    case "fepft":
                         item.Description = "Failed exchange of Password for Access Token";
                         break;
                    case "fepotpft":
                         item.Description = "Failed exchange of Passwordless OTP for Access Token";
                         break;
                    case "fercft":
                         item.Description = "Failed Exchange of Password and MFA Recovery code for Access Token";
                         break;
                    case "fertft":
                         item.Description = "Failed Exchange of Refresh Token for Access Token. This could occur if the refresh token is revoked or expired.";
                         break;
                    case "ferrt":
                         item.Description = "Failed Exchange of Rotating Refresh Token. This could occur when reuse is detected.";
                         break;
                    // Only the text is stored. The reasons listed in it are not checked against
                    // any other field of the entry.
                    case "fi":
                         item.Description = "Failed to accept a user invitation. This could happen if the user accepts an invitation using a different email address than provided in the invitation, or due to a system failure while provisioning the invitation.";
                         break;
                    case "flo":
                         item.Description = "User logout failed";
                         break;
                    case "fn":
                         item.Description = "Failed to send email notification";
                         break;
                    case "fp":
                         item.Description = "Failed Login (Incorrect Password)";
                         break;
                    case "fs":
                         item.Description = "Failed Signup";
                         break;
                    case "fsa":
                         item.Description = "Failed Silent Auth";
                         break;
                    case "fu":
                         item.Description = "Failed Login (Invalid Email/Username)";
                         break;
                    case "fui":
                         item.Description = "Failed to import users";
                         break;
                    case "fv":
                         item.Description = "Failed to send verification email";
                         break;
                    case "fvr":
                         item.Description = "Failed to process verification email request";
                         break;
                    // The gd_ codes cover multi-factor events of both outcomes, so the prefix
                    // alone does not tell whether an event failed. The suffix and the resulting
                    // text do.
                    case "gd_auth_failed":
                         item.Description = "Multi-factor authentication failed. This could happen due to a wrong code entered for SMS/Voice/Email/TOTP factors, or a system failure.";
                         break;
                    case "gd_auth_rejected":
                         item.Description = "A user rejected a Multi-factor authentication request via push-notification.";
                         break;
                    case "gd_auth_succeed":
                         item.Description = "Multi-factor authentication success.";
                         break;
                    case "gd_enrollment_complete":
                         item.Description = "A first time MFA user has successfully enrolled using one of the factors.";
                         break;
                    // The attempt count mentioned in this text is descriptive only. No code here
                    // counts attempts.
                    case "gd_otp_rate_limit_exceed":
                         item.Description = "A user, during enrollment or authentication, enters an incorrect code more than the maximum allowed number of times. Ex: A user enrolling in SMS enters the 6-digit code wrong more than 10 times in a row.";
                         break;
                    case "gd_recovery_failed":
                         item.Description = "A user enters a wrong recovery code when attempting to authenticate.";
                         break;
                    case "gd_recovery_rate_limit_exceed":
                         item.Description = "A user enters a wrong recovery code too many times.";
                         break;
                    case "gd_recovery_succeed":
                         item.Description = "A user successfully authenticates with a recovery code.";
                         break;
                    case "gd_send_email":
                         item.Description = "Email for MFA successfully sent.";
                         break;
                    case "gd_send_pn":
                         item.Description = "Push notification for MFA sent successfully sent.";
                         break;
                    case "gd_send_pn_failure":
                         item.Description = "Push notification for MFA failed.";
                         break;
                    case "gd_send_sms":
                         item.Description = "SMS for MFA successfully sent.";
                         break;
                    case "gd_send_sms_failure":
                         item.Description = "Attempt to send SMS for MFA failed.";
                         break;
                    case "gd_send_voice":
                         item.Description = "Voice call for MFA successfully made.";
                         break;
                    case "gd_send_voice_failure":
                         item.Description = "Attempt to make Voice call for MFA failed.";
                         break;
                    case "gd_start_auth":
                         item.Description = "Second factor authentication event started for MFA.";
                         break;
                    case "gd_start_enroll":
                         item.Description = "Multi-factor authentication enroll has started.";
                         break;
                    case "gd_start_enroll_failed":
                         item.Description = "Push to start enrollement failed.";
                         break;
                    case "gd_tenant_update":
                         item.Description = "Guardian tenant update";
                         break;
                    case "gd_unenroll":
                         item.Description = "Device used for second factor authentication has been unenrolled.";
                         break;
                    case "gd_update_device_account":
                         item.Description = "Device used for second factor authentication has been updated.";
                         break;
                    case "gd_webauthn_challenge_failed":
                         item.Description = "User failed to verify Webauthn factor.";
                         break;
                    case "gd_webauthn_enrollment_failed":
                         item.Description = "WebAuthn factor enrollment failed.";
                         break;
                    case "limit_delegation":
                         item.Description = "Rate limit exceeded to\u00A0/delegation\u00A0endpoint";
                         break;
                    case "limit_mu":
                         item.Description = "An IP address is blocked because it attempted too many failed logins without a successful login. Or an IP address is blocked because it attempted too many sign-ups, whether successful or failed. For more information, see\u00A0Attack Protection.";
                         break;
                    case "limit_wc":
                         item.Description = "An IP address is blocked because it reached the maximum failed login attempts into a single account.";
                         break;
                    case "limit_sul":
                         item.Description = "A user is temporarily prevented from logging in because they reached the maximum logins per time period from the same IP address. For more information, see\u00A0Attack Protection.";
                         break;
                    // Any risk-assessment details mentioned here are not copied into the
                    // description. Only this fixed sentence is assigned.
                    case "mfar":
                         item.Description = "A user has been prompted for multi-factor authentication (MFA). When using Adaptive MFA, Auth0 includes details about the risk assessment.";
                         break;
                    case "mgmt_api_read":
                         item.Description = "API GET operation returning secrets completed successfully";
                         break;
                    case "pla":
                         item.Description = "This log is generated before a login and helps in monitoring the behavior of bot detection without having to enable it.";
                         break;
                    case "pwd_leak":
                         // The word ip here is literal text. Nothing substitutes the entry's
                         // actual address into the description.
                         item.Description = "Someone behind the IP address\u00A0ip\u00A0attempted to login with a leaked password.";
                         break;
                    case "resource_cleanup":
                         item.Description = "Emitted when resources exceeding defined limits were removed.";
                         break;
                    // The single-letter s code and the s-prefixed codes in this run map to success
                    // descriptions, many of them mirroring an f code above, for example fcp and
                    // scp.
                    case "s":
                         item.Description = "Successful login event.";
                         break;
                    case "sapi":
                         item.Description = "Successful management API write event.";
                         break;
                    case "sce":
                         item.Description = "Success Change Email";
                         break;
                    case "scoa":
                         item.Description = "Success cross-origin authentication";
                         break;
                    case "scp":
                         item.Description = "Success Change Password";
                         break;
                    case "scph":
                         item.Description = "Success Post Change Password Hook";
                         break;
                    case "scpn":
                         item.Description = "Success Change Phone Number";
                         break;
                    case "scpr":
                         item.Description = "Success Change Password Request";
                         break;
                    case "scu":
                         item.Description = "Success Change Username";
                         break;
                    case "sd":
                         item.Description = "Success Delegation";
                         break;
                    case "sdu":
                         item.Description = "User successfully deleted";
                         break;
                    case "seacft":
                         item.Description = "Successful exchange of authorization code for Access Token";
                         break;
                    case "seccft":
                         item.Description = "Successful exchange of Access Token for a Client Credentials Grant";
                         break;
                    case "sede":
                         item.Description = "Successful exchange of device code for Access Token";
                         break;
                    case "sens":
                         item.Description = "Native Social Login";
                         break;
                    case "seoobft":
                         item.Description = "Successful exchange of Password and OOB Challenge for Access Token";
                         break;
                    case "seotpft":
                         item.Description = "Successful exchange of Password and OTP Challenge for Access Token";
                         break;
                    case "sepft":
                         item.Description = "Successful exchange of Password for Access Token";
                         break;
                    case "sercft":
                         item.Description = "Successful exchange of Password and MFA Recovery code for Access Token";
                         break;
                    case "sertft":
                         item.Description = "Successful exchange of Refresh Token for Access Token";
                         break;
                    case "si":
                         item.Description = "Successfully accepted a user invitation";
                         break;
                    case "signup_pwd_leak":
                         item.Description = "Someone behind the IP address\u00A0ip\u00A0attempted to signup with a leaked password.";
                         break;
                    case "srrt":
                         item.Description = "Successfully revoked a Refresh Token";
                         break;
                    case "slo":
                         item.Description = "User successfully logged out";
                         break;
                    case "ss":
                         item.Description = "Success Signup";
                         break;
                    case "ssa":
                         item.Description = "Success Silent Auth";
                         break;
                    case "sui":
                         item.Description = "Successfully imported users";
                         break;
                    case "sv":
                         item.Description = "Successfully consumed email verification link";
                         break;
                    case "svr":
                         item.Description = "Successfully called verification email endpoint. Verification email in queue to send.";
                         break;
                    // The sys_ codes, like admin_update_launch at the top, describe platform
                    // update events rather than user actions.
                    case "sys_os_update_end":
                         item.Description = "Auth0 OS Update Ended";
                         break;
                    case "sys_os_update_start":
                         item.Description = "Auth0 OS Update Started";
                         break;
                    case "sys_update_end":
                         item.Description = "Auth0 Update Ended";
                         break;
                    case "sys_update_start":
                         item.Description = "Auth0 Update Started";
                         break;
                    case "ublkdu":
                         item.Description = "User block setup by anomaly detection has been released";
                         break;
                    // This is the last case. A Type not listed anywhere falls through the switch
                    // unchanged, so supporting another code takes only another case with its own
                    // break.
                    case "w":
                         item.Description = "Filters for logs of type\u00A0warning\u00A0during login";
                         break;

                }
            }

            // Returns the same instance it received, not a copy, so any reference to the page
            // taken before mapping also sees the filled descriptions.
            return items;
        }
    }
}
