/*
 * Base types for entities and events. Each entity gets a new Guid id and a UTC creation time at
 * construction, and collects domain events until ClearDomainEvents empties the list. Domain events
 * are MediatR notifications, and their handlers implement HandleAsync, which Handle forwards to.
 * Integration events carry their own Guid and have a separate handler base that is not tied to
 * MediatR.
 */
using System.Reflection;
using MediatR;

namespace LANBERO.Domain.Common;

public abstract class BaseEntity
{
    /// <summary>
    /// Events build up across AddDomainEvent calls, duplicates included, and stay until
    /// ClearDomainEvents.
    /// </summary>
    private readonly List<DomainEvent> domainEvents = [];

    public Guid Id { get; private set; } = Guid.NewGuid();
    public DateTimeOffset CreatedOn { get; private set; } = DateTimeOffset.UtcNow;

    public IReadOnlyCollection<DomainEvent> DomainEvents => domainEvents;

    public void AddDomainEvent(DomainEvent domainEvent) => domainEvents.Add(domainEvent);

    public void ClearDomainEvents() => domainEvents.Clear();

    public void SetId(Guid id) => Id = id;
}

public abstract class DomainEvent : INotification
{
    public DateTimeOffset OccurredOn { get; } = DateTimeOffset.UtcNow;
}

public abstract class DomainEventHandler<T> : INotificationHandler<T> where T : DomainEvent
{
    public Task Handle(T notification, CancellationToken cancellationToken) => HandleAsync(notification, cancellationToken);

    public abstract Task HandleAsync(T @event, CancellationToken cancellationToken);
}

public abstract class IntegrationEvent
{
    public Guid Id { get; } = Guid.NewGuid();
}

public abstract class IntegrationEventHandler<T> where T : IntegrationEvent
{
    public abstract Task HandleAsync(T @event, CancellationToken cancellationToken);
}

/// <summary>
/// Turns a domain event into the integration event to send, and names the assemblies that hold
/// the integration event handlers.
/// </summary>
public interface IIntegrationEventMapper
{
    IntegrationEvent Map(DomainEvent domainEvent);

    Assembly[] GetAssemblies();
}
