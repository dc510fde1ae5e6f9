/*
 * Converts domain events into integration events for the web application and tells the base mapper
 * which assemblies to scan. GetAssemblies puts this assembly first, then appends whatever the base
 * class returns. MapDomainEvent picks the integration event by the domain event's runtime type,
 * and any type not listed in the switch yields an EmptyEvent.
 */
using System.Reflection;
using LANBERO.Application.Common.Events;
using LANBERO.Application.Common.IntegrationEvents;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Domain.Common;
using LANBERO.Domain.Web.Events;

namespace LANBERO.Application.Web.Common.EventMappers;

public class WebApplicationIntegrationEventMapper :
    IntegrationEventMapper, IIntegrationEventMapper
{
    public WebApplicationIntegrationEventMapper()
    {
    }

    public override Assembly[] GetAssemblies()
    {
        var assemblies = new List<Assembly>
        {
            Assembly.GetAssembly(typeof(WebApplicationIntegrationEventMapper))!
        };
        assemblies.AddRange(base.GetAssemblies());
        return assemblies.ToArray();
    }

    protected override IntegrationEvent MapDomainEvent<T>(T domainEvent)
    {
        // The organisation case reads only the first admin. With no admins, the full name becomes
        // a single space, because each null part concatenates as empty, and the email and
        // activation code become empty strings. Null organisation names, email addresses and user
        // activation codes likewise become empty strings.
        return domainEvent switch
        {
            OrganisationCreatedEvent @event =>
                new OrganisationCreatedIntegrationEvent(@event.Organisation.Id,
                    @event.Organisation.Admins.FirstOrDefault()?.Admin.FirstName + " " + @event.Organisation.Admins.FirstOrDefault()?.Admin.LastName,
                    @event.Organisation.Name ?? "",
                    @event.Organisation.Admins.FirstOrDefault()?.Admin.EmailAddress.Address ?? "",
                    @event.Organisation.Admins.FirstOrDefault()?.Admin.UserAccount?.ActivationCode ?? ""),
            UserFileImportCreatedEvent @event =>
                new UserImportFileIntegrationEvent(@event.UserFileImport.Id),
            UserCreatedEvent @event =>
                new UserCreatedIntegrationEvent(@event.User.Id, $"{@event.User.FirstName} {@event.User.LastName}",
                    @event.User.Organisation.Name ?? "",
                    @event.User.EmailAddress.Address ?? "", @event.User.UserAccount?.ActivationCode ?? ""),
            ResetCodeGeneratedEvent @event =>
                new ResetCodeGeneratedIntegrationEvent(@event.User.Id,
                    @event.ResetCode,
                    $"{@event.User.FirstName} {@event.User.LastName}",
                    @event.User.EmailAddress.Address ?? ""),
            SendOTPEvent @event =>
                new SendOTPIntegrationEvent(@event.UserId),
            SubscriptionCompletedEvent @event =>
                new SubscriptionCompletedIntegrationEvent(@event.UserId, @event.SubscriptionId,
                    @event.InvoiceId),
            _ => new EmptyEvent()
        };
    }
}
