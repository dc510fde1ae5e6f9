/*
 * Base for mapping domain events to integration events. Map forwards to the subclass's generic
 * MapDomainEvent, and GetAssemblies returns this class's assembly unless overridden.
 */
using System.Reflection;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.IntegrationEvents;

public abstract class IntegrationEventMapper : IIntegrationEventMapper
{
    public IntegrationEvent Map(DomainEvent domainEvent) => MapDomainEvent(domainEvent);

    public virtual Assembly[] GetAssemblies() => [typeof(IntegrationEventMapper).Assembly];

    protected abstract IntegrationEvent MapDomainEvent<T>(T domainEvent) where T : DomainEvent;
}
