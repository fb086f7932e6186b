/*
 * Nimbus bus event contract carrying a user's email, Auth0 user id and tenant id.
 */
using Nimbus.MessageContracts;

namespace PelsaVik.Services.Access.SDK.Messages.Events
{
    public class UserDeletedEvent : IBusEvent
    {
        public string Email { get; set; }

        public string Auth0UserId { get; set; }

        public string TenantId { get; set; }
    }
}
