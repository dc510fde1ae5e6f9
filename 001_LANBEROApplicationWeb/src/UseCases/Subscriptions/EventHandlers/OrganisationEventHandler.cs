/*
 * Reacts to a newly created organisation by fetching the default plan and, if one exists, sending
 * AddSubscription with the event's organisation, billing cycle and start date. When no default
 * plan is returned, the organisation gets no subscription.
 */
using MediatR;
using LANBERO.Application.Web.UseCases.Plans.Fetch;
using LANBERO.Application.Web.UseCases.Subscriptions.Create;
using LANBERO.Domain.Common;
using LANBERO.Domain.Web.Events;
using LANBERO.Shared.DTOs.Plans;

namespace LANBERO.Application.Web.UseCases.Subscriptions.EventHandlers;

public class OrganisationEventHandler(IMediator mediator) : DomainEventHandler<OrganisationCreatedEvent>
{
    public override async Task HandleAsync(OrganisationCreatedEvent @event, CancellationToken cancellationToken)
    {
        var plan = await mediator.Send(new GetDefaultPlan(), cancellationToken);

        if (plan is null) return;

        await mediator.Send(new AddSubscription
        {
            UserOrganisation = @event.Organisation,
            BillingCycle = @event.BillingCycle,
            StartDate = @event.StartDate,
            PlanId = plan.Id
        }, cancellationToken);

    }
}
