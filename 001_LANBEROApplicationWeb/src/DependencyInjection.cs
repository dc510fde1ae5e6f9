/*
 * Registers the web application layer's services. These are MediatR handlers from this assembly
 * with exception and validation pipeline behaviours, a single shared integration event mapper, and
 * FluentValidation validators and AutoMapper profiles from the same assembly. It then registers,
 * as transient under its own type, each concrete class whose direct base is a constructed
 * IntegrationEventHandler<>.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Reflection;
using LANBERO.Application.Common.Behaviours;
using LANBERO.Application.Web.Common.EventMappers;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web;

public static class DependencyInjection
{
    public static void AddGlobalApplication(this IServiceCollection services)
    {
        services.AddMediatR(cfg =>
        {
            cfg.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
            cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(UnhandledExceptionBehaviour<,>),
                ServiceLifetime.Transient);
           cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(ValidationBehaviour<,>),
                ServiceLifetime.Transient);
        });
        var eventMapper = new WebApplicationIntegrationEventMapper();
        services.AddSingleton<IIntegrationEventMapper>(eventMapper);
        services.AddValidatorsFromAssembly(Assembly.GetExecutingAssembly());
        services.AddAutoMapper(_ => { }, Assembly.GetExecutingAssembly());

        var integrationType = typeof(IntegrationEventHandler<>);
        var assemblyTypes = Assembly.GetExecutingAssembly().GetTypes();
        //Register integration event handlers
        foreach (var handlerType in assemblyTypes.Where(x => !x.IsAbstract && x.BaseType is { IsGenericType: true } && x.BaseType.GetGenericTypeDefinition() == integrationType))
        {
            services.AddTransient(handlerType);
        }
    }
}
