/*
 * Hands out repositories bound to one shared AppDbContext and saves through an outbox. A save
 * writes one IntegrationOutBox row per mapped integration event in the same SaveChanges as the
 * entity changes. It then publishes the domain events through MediatR and passes each integration
 * event to the handlers found in the mapper's assemblies. A second save marks a row dispatched
 * only when all its handlers finish; otherwise the row stays pending.
 */
using System.Text.Json;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Events;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LANBERO.Persistence.Web;

public class UnitOfWork(AppDbContext context, IMediator mediator, IIntegrationEventMapper eventMapper,
    IServiceProvider serviceProvider, ILogger<UnitOfWork> logger) : IUnitOfWork
{
    private static readonly JsonSerializerOptions JsonOptions = new() { IncludeFields = true };
    /// <summary>
    /// One repository per entity type for the life of this unit of work, and every one of them
    /// shares the same context.
    /// </summary>
    private readonly Dictionary<Type, object> repositories = [];

    public IRepository<T> GetRepository<T>(bool cached = true) where T : BaseEntity
    {
        // Uncached repositories are new on each call and never stored, but they still use the
        // shared context.
        if (!cached) return new Repository<T>(context);
        if (!repositories.TryGetValue(typeof(T), out var repository))
        {
            repository = new Repository<T>(context);
            repositories.Add(typeof(T), repository);
        }
        return (IRepository<T>)repository;
    }

    public IGenericRepository<T> GetGenericRepository<T>() where T : class => new GenericRepository<T>(context);

    public IDbContextTransaction BeginTransaction() => context.Database.BeginTransaction();

    /// <summary>
    /// Takes the domain events off the tracked entities, stores an outbox row for each integration
    /// event they map to, saves, publishes the domain events, then runs the integration handlers
    /// and marks their rows dispatched. A save made by a handler only sees the events raised after
    /// this one took its own.
    /// </summary>
    public async Task<int> SaveChangesAsync()
    {
        var entities = context.ChangeTracker.Entries<BaseEntity>().Select(e => e.Entity)
            .Where(e => e.DomainEvents.Count > 0).ToList();
        var domainEvents = entities.SelectMany(e => e.DomainEvents).ToList();
        entities.ForEach(e => e.ClearDomainEvents());

        // Domain events that the mapper turns into EmptyEvent have no integration counterpart, so
        // they get no outbox row.
        var integrationEvents = domainEvents.Select(eventMapper.Map).Where(e => e is not EmptyEvent).ToList();
        foreach (var integrationEvent in integrationEvents)
        {
            var outBox = new IntegrationOutBox
            {
                Type = integrationEvent.GetType().FullName!,
                Data = JsonSerializer.Serialize(integrationEvent, integrationEvent.GetType(), JsonOptions)
            };
            // The row takes the event's id so that DispatchAsync can find it again with FindAsync.
            outBox.SetId(integrationEvent.Id);
            context.Add(outBox);
        }

        // The count includes the outbox rows, so an update to one entity that raises one mapped
        // event returns 2.
        var count = await context.SaveChangesAsync();

        foreach (var domainEvent in domainEvents) await mediator.Publish(domainEvent);
        foreach (var integrationEvent in integrationEvents) await DispatchAsync(integrationEvent);

        return count;
    }

    private async Task DispatchAsync(IntegrationEvent integrationEvent)
    {
        var handlerType = typeof(IntegrationEventHandler<>).MakeGenericType(integrationEvent.GetType());
        // Every call scans all types in those assemblies. Each concrete handler type must be
        // registered in the container, or GetRequiredService throws and the row stays pending.
        var handlers = eventMapper.GetAssemblies().SelectMany(a => a.GetTypes())
            .Where(t => !t.IsAbstract && handlerType.IsAssignableFrom(t));
        try
        {
            foreach (var type in handlers)
            {
                var handler = serviceProvider.GetRequiredService(type);
                await (Task)handlerType.GetMethod(nameof(IntegrationEventHandler<IntegrationEvent>.HandleAsync))!
                    .Invoke(handler, [integrationEvent, CancellationToken.None])!;
            }
        }
        catch (Exception ex)
        {
            // The row stays pending, so the event can be sent again later.
            logger.LogError(ex, "Integration event {Type} {Id} was not dispatched", integrationEvent.GetType().Name, integrationEvent.Id);
            return;
        }

        // Handlers run one after another, so when a later one fails the earlier ones have already
        // run and will run again if the event is sent again.
        var row = await context.Set<IntegrationOutBox>().FindAsync(integrationEvent.Id);
        row!.Completed = true;
        row.EventStatus = EventStatus.Dispatched;
        await context.SaveChangesAsync();
    }
}
