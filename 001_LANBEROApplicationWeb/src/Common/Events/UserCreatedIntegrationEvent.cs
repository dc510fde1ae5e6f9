/*
 * Immutable data for a new user's activation email: id, full name, organisation name, email and
 * activation code. The mapper passes empty strings for a missing organisation name, email or code.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class UserCreatedIntegrationEvent : IntegrationEvent
{
    public UserCreatedIntegrationEvent(Guid userId, string fullName,
        string organisationName, string email, string activationCode)
    {
        UserId = userId;
        FullName = fullName;
        OrganisationName = organisationName;
        Email = email;
        ActivationCode = activationCode;
    }

    public Guid UserId { get; }

    public string FullName { get; }

    public string OrganisationName { get; }

    public string Email { get; }

    public string ActivationCode { get; }
}
