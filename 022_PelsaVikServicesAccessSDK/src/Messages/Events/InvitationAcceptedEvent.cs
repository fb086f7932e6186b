/*
 * Event contract sent over the Nimbus bus as an IBusEvent, carrying a user's name, email, Auth0
 * id, tenant id and group names.
 */
using Nimbus.MessageContracts;

namespace PelsaVik.Services.Access.SDK.Messages.Events
{
    public class InvitationAcceptedEvent : IBusEvent
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Auth0UserId { get; set; }
        public string TenantId { get; set; }
        public string[] Groups { get; set; }
    }
}
