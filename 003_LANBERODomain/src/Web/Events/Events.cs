/*
 * Domain events that carry the entity or ids a handler needs after an organisation, client, user,
 * password, import, payment or subscription change. Each keeps its constructor values in read-only
 * properties.
 */
using LANBERO.Domain.Common;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Web.Events;

public class OrganisationCreatedEvent(UserOrganisation organisation, DateTimeOffset startDate) : DomainEvent
{
    public UserOrganisation Organisation { get; } = organisation;
    public DateTimeOffset StartDate { get; } = startDate;
    /// <summary>
    /// The constructor takes no billing cycle, so every event of this kind reports Monthly.
    /// </summary>
    public BillingCycle BillingCycle { get; } = BillingCycle.Monthly;
}

public class ClientCreatedEvent(UserOrganisation organisation) : DomainEvent
{
    public UserOrganisation Organisation { get; } = organisation;
}

public class UserCreatedEvent(User user) : DomainEvent
{
    public User User { get; } = user;
}

public class SendOTPEvent(Guid userId) : DomainEvent
{
    public Guid UserId { get; } = userId;
}

public class ResetCodeGeneratedEvent(User user, string resetCode) : DomainEvent
{
    public User User { get; } = user;
    public string ResetCode { get; } = resetCode;
}

public class PasswordChangedEvent(User user) : DomainEvent
{
    public User User { get; } = user;
}

public class UserFileImportCreatedEvent(UserImportFile userFileImport) : DomainEvent
{
    public UserImportFile UserFileImport { get; } = userFileImport;
}

public class PaymentCompletedEvent(Payment payment) : DomainEvent
{
    public Payment Payment { get; } = payment;
}

/// <summary>
/// Only ids travel here, so the entities themselves are not carried with the event.
/// </summary>
public class SubscriptionCompletedEvent(Guid userId, Guid subscriptionId, Guid invoiceId) : DomainEvent
{
    public Guid UserId { get; } = userId;
    public Guid SubscriptionId { get; } = subscriptionId;
    public Guid InvoiceId { get; } = invoiceId;
}
