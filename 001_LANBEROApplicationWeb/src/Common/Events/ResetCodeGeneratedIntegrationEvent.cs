/*
 * Immutable data for a password reset email: the user's id plus the reset code, full name and
 * email address, each of which may be null.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class ResetCodeGeneratedIntegrationEvent : IntegrationEvent
{
    public ResetCodeGeneratedIntegrationEvent(Guid userId,
        string? resetCode,
        string? fullName,
        string? emailAddress)
    {
        UserId = userId;
        ResetCode = resetCode;
        FullName = fullName;
        EmailAddress = emailAddress;
    }

    public Guid UserId { get; }

    public string? ResetCode { get; }

    public string? FullName { get; }

    public string? EmailAddress { get; }
}
