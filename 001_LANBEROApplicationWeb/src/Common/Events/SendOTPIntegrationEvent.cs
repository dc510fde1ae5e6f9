/*
 * Identifies, by UserId, the user whose OTP code is emailed.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class SendOTPIntegrationEvent : IntegrationEvent
{
    public SendOTPIntegrationEvent(Guid userId)
    {
        UserId = userId;
    }

    public Guid UserId { get; }
}
