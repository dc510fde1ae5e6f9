using LANBERO.Domain.Common;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Events;

/// <summary>
/// Asks the handlers to resolve a role name into a role type.
/// </summary>
public class GetUserRoleTypeEvent(UserRoleTypeRequest roleRequest) : DomainEvent
{
    public UserRoleTypeRequest RoleRequest { get; } = roleRequest;
}

public class UserRoleTypeRequest(string roleName)
{
    public string RoleName { get; } = roleName;
    public UserRoleType? UserRole { get; private set; }

    public void SetRole(UserRoleType role) => UserRole = role;
}

/// <summary>
/// Published while a token is built, so the handlers can add claims for the user.
/// </summary>
public class BuildClaimsEvent(AuthenticationClaims authenticationClaims) : DomainEvent
{
    public AuthenticationClaims AuthenticationClaims { get; } = authenticationClaims;
}

public class AuthenticationClaims
{
    public Guid UserId { get; set; }
    public Guid? OrganisationId { get; set; }
    public List<(string Type, string Value)> Claims { get; } = [];

    public void SetClaims(params (string, string)[] claims) => Claims.AddRange(claims);
}
