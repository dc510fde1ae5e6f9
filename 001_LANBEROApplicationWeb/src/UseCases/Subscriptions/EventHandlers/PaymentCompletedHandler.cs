/*
 * Reacts to a completed payment by forwarding its Payment object to an UpgradeSubscription request
 * through the mediator, passing the cancellation token along.
 */
using MediatR;
using LANBERO.Application.Web.UseCases.Subscriptions.Create;
using LANBERO.Application.Web.UseCases.Subscriptions.Modify;
using LANBERO.Domain.Common;
using LANBERO.Domain.Web.Events;

namespace LANBERO.Application.Web.UseCases.Subscriptions.EventHandlers;

public class PaymentCompletedHandler(IMediator mediator) : DomainEventHandler<PaymentCompletedEvent>
{
    public override async Task HandleAsync(PaymentCompletedEvent @event, CancellationToken cancellationToken)
    {
        await mediator.Send(new UpgradeSubscription
        {
            Payment = @event.Payment
        }, cancellationToken);
    }
}
