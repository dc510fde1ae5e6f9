/*
 * Fills in permission claims when a BuildClaimsEvent is raised. It asks MediatR for the user's
 * permission names within the organisation taken from the event's claims, then stores each name as
 * a ("Permission", name) claim pair.
 */
using MediatR;
using LANBERO.Application.Web.UseCases.Permissions.Queries;
using LANBERO.Domain.Common;
using LANBERO.Domain.Events;

namespace LANBERO.Application.Web.Common.DomainEventHandlers;

public class ClaimsBuilderEventHandler : DomainEventHandler<BuildClaimsEvent>
{
    private readonly IMediator mediator;

    public ClaimsBuilderEventHandler(IMediator mediator)
    {
        this.mediator = mediator;
    }

    public override async Task HandleAsync(BuildClaimsEvent @event, CancellationToken cancellationToken)
    {
        var permissionNames = await mediator.Send(new GetUserPermissions()
            { UserId = @event.AuthenticationClaims.UserId, OrgId = @event.AuthenticationClaims.OrganisationId});
        @event.AuthenticationClaims.SetClaims(permissionNames.Select(x=>("Permission",x)).ToArray());
    }
}
