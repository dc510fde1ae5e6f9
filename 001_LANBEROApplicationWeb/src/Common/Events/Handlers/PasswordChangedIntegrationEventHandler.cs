/*
 * Subscribes to OrganisationCreatedIntegrationEvent with a handler whose body is empty, so
 * receiving the event has no effect.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class PasswordChangedIntegrationEventHandler : IntegrationEventHandler<OrganisationCreatedIntegrationEvent>
{
    public PasswordChangedIntegrationEventHandler()
    {
    }

    public override async Task HandleAsync(OrganisationCreatedIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
    }
}
