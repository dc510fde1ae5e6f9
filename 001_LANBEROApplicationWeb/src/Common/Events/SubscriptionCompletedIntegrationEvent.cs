/*
 * Immutable record of a completed subscription holding the user, subscription and invoice ids. The
 * email handler reads only UserId.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class SubscriptionCompletedIntegrationEvent : IntegrationEvent
{
    public SubscriptionCompletedIntegrationEvent(Guid userId,
        Guid subscriptionId, Guid invoiceId)
    {
        UserId = userId;
        SubscriptionId = subscriptionId;
        InvoiceId = invoiceId;
    }

    public Guid UserId { get; }
    public Guid SubscriptionId { get; }
    public Guid InvoiceId { get; }
}
