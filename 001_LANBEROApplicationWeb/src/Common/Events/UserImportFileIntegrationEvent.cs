/*
 * Carries only the id of a created user file import, held in a readonly field.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class UserImportFileIntegrationEvent : IntegrationEvent
{
    public readonly Guid UserImportFileId;

    public UserImportFileIntegrationEvent(Guid userImportFileId)
    {
        UserImportFileId = userImportFileId;
    }
}
