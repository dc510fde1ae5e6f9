using LANBERO.Domain.Common;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Entities;

/// <summary>
/// One integration event waiting to be dispatched, stored with the save that raised it.
/// </summary>
public class IntegrationOutBox : BaseEntity
{
    public string Type { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;
    public bool Completed { get; set; }
    public EventStatus EventStatus { get; set; } = EventStatus.Pending;
}
