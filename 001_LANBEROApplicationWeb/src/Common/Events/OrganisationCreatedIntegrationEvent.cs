/*
 * Carries what the organisation-created activation email needs: the organisation id, the first
 * admin's full name and email, the organisation name and the activation code. All are set once in
 * readonly fields, and the email parameter is stored as EmailAddress.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class OrganisationCreatedIntegrationEvent : IntegrationEvent
{
    public readonly Guid OrganisationId;
    public readonly string FullName;
    public readonly string OrganisationName;
    public readonly string EmailAddress;
    public readonly string ActivationCode;

    public OrganisationCreatedIntegrationEvent(Guid organisationId, string fullName, string organisationName,
        string email, string activationCode)
    {
        OrganisationId = organisationId;
        FullName = fullName;
        OrganisationName = organisationName;
        EmailAddress = email;
        ActivationCode = activationCode;
    }
}
