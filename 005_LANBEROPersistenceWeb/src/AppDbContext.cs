using LANBERO.Domain.Common;
using LANBERO.GenericDomain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LANBERO.Persistence.Web;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    /// <summary>
    /// SQLite cannot order or compare DateTimeOffset and decimal values, so both are stored as numbers.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<DateTimeOffset>().HaveConversion<DateTimeOffsetToBinaryConverter>();
        configurationBuilder.Properties<decimal>().HaveConversion<double>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Every entity of the domain gets a table; ids are made by the entities themselves.
        var entityTypes = typeof(User).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract);
        foreach (var type in entityTypes)
        {
            modelBuilder.Entity(type).Ignore(nameof(BaseEntity.DomainEvents));
            modelBuilder.Entity(type).Property(nameof(BaseEntity.Id)).ValueGeneratedNever();
        }

        modelBuilder.Entity<FeatureTypeItem>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<Role>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<PermissionType>().Property(x => x.Id).ValueGeneratedNever();

        modelBuilder.Entity<User>().OwnsOne(x => x.EmailAddress);
        modelBuilder.Entity<User>().HasOne(x => x.UserAccount).WithOne().HasForeignKey<UserAccount>("UserId");
        modelBuilder.Entity<UserOrganisation>().HasOne(x => x.ParentOrganisation).WithMany().HasForeignKey("ParentOrganisationId");
        modelBuilder.Entity<UserOrganisation>().HasOne(x => x.Subscription).WithOne(x => x.Organisation)
            .HasForeignKey<Subscription>("OrganisationId");
        modelBuilder.Entity<Subscription>().HasMany(x => x.PlanHistoryRecords).WithOne(x => x.Subscription)
            .HasForeignKey("SubscriptionId");
        // The current history points back at its subscription, so a new subscription and its first
        // history are inserted in that order.
        modelBuilder.Entity<Subscription>().HasOne(x => x.CurrentPlanHistory).WithOne()
            .HasForeignKey<PlanHistory>("CurrentForSubscriptionId");
        modelBuilder.Entity<Plan>().OwnsOne(x => x.MonthlyPrice);
        modelBuilder.Entity<Plan>().OwnsOne(x => x.YearlyPrice);
        modelBuilder.Entity<PlanHistory>().OwnsOne(x => x.Money);
        modelBuilder.Entity<Invoice>().OwnsOne(x => x.Charge);
        modelBuilder.Entity<Payment>().OwnsOne(x => x.Amount);
    }
}
