/*
 * Registers the web persistence layer with dependency injection and seeds a new database.
 * AddPersistenceWeb runs while services are set up. EnsurePersistenceCreated runs on the built
 * provider and adds the seed rows only on the call that creates the database.
 */
using JWTTokenHelper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.Services;
using LANBERO.Domain.Web.Common.Payment;
using LANBERO.GenericDomain.Entities;
using LANBERO.Persistence.Web.Services;
using LANBERO.PresentationShared.Services;
using LANBERO.Shared.Enums;
using LANBERO.Domain.ValueObjects;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Persistence.Web;

public static class DependencyInjection
{
    /// <summary>
    /// The SQLite database (ConnectionStrings:Default), the unit of work and the services the
    /// handlers are given: email (Email:*), tokens (Jwt:*), settings and payment mappers.
    /// </summary>
    public static IServiceCollection AddPersistenceWeb(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddDbContext<AppDbContext>(options => options.UseSqlite(configuration.GetConnectionString("Default")));
        // Scoped, like the DbContext from AddDbContext, so each scope gets one unit of work over
        // one context.
        services.AddScoped<IUnitOfWork, UnitOfWork>();
        services.AddSingleton<IEmailSender>(new EmailSender(configuration));
        services.AddSingleton<IJwtConfigProvider>(new JwtConfigProvider(configuration));
        // Read once here. A missing Jwt:Key becomes an empty string, whereas JwtConfigProvider
        // throws when asked for it.
        services.AddSingleton(new JwtConfig
        {
            Audience = configuration["Jwt:Audience"],
            Issuer = configuration["Jwt:Issuer"],
            JwtKey = configuration["Jwt:Key"] ?? string.Empty
        });
        services.AddSingleton(new AppConfigService(configuration));
        services.AddSingleton<IPaymentGatewayMapper, PaymentGatewayMapper>();
        services.AddSingleton<IPaymentConfigMapper, PaymentConfigMapper>();
        return services;
    }

    /// <summary>
    /// Creates the database when it does not exist yet, with its seed data.
    /// </summary>
    public static void EnsurePersistenceCreated(this IServiceProvider provider)
    {
        // AppDbContext is scoped, so it is resolved from a scope that disposes it afterwards.
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // EnsureCreated returns false for an existing database, so the seed is never added twice;
        // it applies no migrations.
        if (!context.Database.EnsureCreated()) return;

        // The default plan: private, with a monthly price of 0.
        var plan = Plan.CreatePlan("Free", "Default plan", Money.Create(0, "USD").Value, Money.Create(0, "USD").Value);
        plan.MakePrivate();
        context.Add(plan);

        // The feature type is stored by name in the "full type name, assembly name" form.
        var userLimit = typeof(UserLimitFeature);
        context.Add(new FeatureTypeItem(FeatureType.UserLimit.Id, FeatureType.UserLimit.Name)
            { FeatureTypeName = $"{userLimit.FullName}, {userLimit.Assembly.GetName().Name}" });

        string[] permissions = ["users.manage", "subscription.manage", "profile.view"];
        // Ids follow array order: users.manage is 1, subscription.manage is 2 and profile.view is
        // 3. The grants below use these numbers, so reordering the array changes what each role
        // may do.
        context.AddRange(permissions.Select((name, i) => new PermissionType { Id = i + 1, Name = name }));
        var grants = new Dictionary<UserRoleType, int[]>
        {
            [UserRoleType.Administrator] = [1, 2, 3],
            [UserRoleType.Subscriber] = [2, 3],
            [UserRoleType.User] = [3]
        };
        // Each role gets RolePermission rows that point at those ids; Subscriber, for example,
        // gets 2 and 3.
        context.AddRange(grants.Select(g => new Role
        {
            Id = g.Key.Id,
            Name = g.Key.Name,
            Permissions = g.Value.Select(p => new RolePermission { PermissionTypeId = p }).ToList()
        }));

        context.Add(new SiteSettings("SignUpSetting", "SignUpView", "standard"));
        // All seed rows are inserted by this one save.
        context.SaveChanges();
    }
}
