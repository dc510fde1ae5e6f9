using LANBERO.Domain.Common;
using LANBERO.Domain.Events;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.Common.DomainEventHandlers;

public class RoleRequestEventHandler : DomainEventHandler<GetUserRoleTypeEvent>
{
    public RoleRequestEventHandler()
    {
    }

    public override Task HandleAsync(GetUserRoleTypeEvent @event, CancellationToken cancellationToken)
    {
        // A role name that cannot be resolved is swallowed, leaving the request unchanged.
        try
        {
            //if the user is not logged in via the identity system and we are using API keys
            //The role will be populated automatically
            //Allowing the roles to be set
            var role = CustomEnumeration.FromDisplayName<UserRoleType>(@event.RoleRequest.RoleName);
            // A role already set on the request is never replaced.
            if (role != null && @event.RoleRequest.UserRole == null) @event.RoleRequest.SetRole(role);
        }
        catch
        {
        }

        return Task.CompletedTask;
    }
}
