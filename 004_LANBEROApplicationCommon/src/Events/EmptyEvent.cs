using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Events;

/// <summary>
/// A domain event that has nothing to send.
/// </summary>
public class EmptyEvent : IntegrationEvent;
