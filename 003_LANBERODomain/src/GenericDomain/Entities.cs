/*
 * Domain entities for organisations with their users, accounts, roles and reset tokens, and for
 * plans, subscriptions, plan histories, payments, invoices, site settings and import files. An
 * organisation holds its users and its admin links, and a subscription ties an organisation to a
 * plan. SetCurrentPlan produces the PlanHistory that records the price for the billing cycle, and
 * invoices point back to the subscription and that history. Most properties have private setters,
 * so changes go through setter methods, constructors or static factories, and several types hide
 * their parameterless constructor.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.ValueObjects;
using LANBERO.Shared.Enums;

namespace LANBERO.GenericDomain.Entities;

public class UserOrganisation : BaseEntity
{
    /// <summary>
    /// Reachable only inside the class or by reflection, so other code must supply a name and
    /// users.
    /// </summary>
    private UserOrganisation() { }

    /// <summary>
    /// Keeps the given list itself as Users, so later changes to that list show up on the
    /// organisation.
    /// </summary>
    public UserOrganisation(string name, List<User> users)
    {
        Name = name;
        Users = users;
    }

    public string? Name { get; private set; }
    /// <summary>
    /// ExternalUserId and ApiKey stay null until their setters run.
    /// </summary>
    public string? ExternalUserId { get; private set; }
    public string? ApiKey { get; private set; }
    /// <summary>
    /// Defaults to Client, the enum's zero value, until SetOrganisationType is called.
    /// </summary>
    public OrganisationTypeId OrganisationType { get; private set; }
    public UserOrganisation? ParentOrganisation { get; private set; }
    public Subscription? Subscription { get; private set; }
    public ICollection<User> Users { get; private set; } = [];
    public ICollection<OrganisationAdmin> Admins { get; private set; } = [];

    public void SetName(string name) => Name = name;
    public void SetExternalId(string externalId) => ExternalUserId = externalId;
    public void SetApiKey(string apiKey) => ApiKey = apiKey;
    public void SetOrganisationType(OrganisationTypeId organisationType) => OrganisationType = organisationType;
    /// <summary>
    /// Accepts null, which clears any parent.
    /// </summary>
    public void SetParentOrganisation(UserOrganisation? parent) => ParentOrganisation = parent;
    /// <summary>
    /// Adds a new admin link on every call without a duplicate check, so calling it twice for one
    /// user gives two links.
    /// </summary>
    public void SetAdminUser(User user) => Admins.Add(new OrganisationAdmin(this, user));
}

/// <summary>
/// Links an organisation to one of its admin users.
/// </summary>
public class OrganisationAdmin : BaseEntity
{
    private OrganisationAdmin() { }

    public OrganisationAdmin(UserOrganisation organisation, User admin)
    {
        Organisation = organisation;
        Admin = admin;
    }

    /// <summary>
    /// Both links stay null! until the public constructor sets them.
    /// </summary>
    public UserOrganisation Organisation { get; private set; } = null!;
    public User Admin { get; private set; } = null!;
}

public class User : BaseEntity
{
    private User() { }

    /// <summary>
    /// The user is not added to organisation.Users here; linking the organisation side is up to the
    /// caller.
    /// </summary>
    public User(string firstName, string lastName, EmailAddress emailAddress, UserOrganisation organisation)
    {
        FirstName = firstName;
        LastName = lastName;
        EmailAddress = emailAddress;
        Organisation = organisation;
    }

    public string FirstName { get; private set; } = string.Empty;
    public string LastName { get; private set; } = string.Empty;
    /// <summary>
    /// Set only by the public constructor; no method changes the address afterwards.
    /// </summary>
    public EmailAddress EmailAddress { get; private set; } = null!;
    public UserOrganisation Organisation { get; private set; } = null!;
    /// <summary>
    /// Null until AddUserAccount. UpdatePassword and UnLockPassword dereference it directly and
    /// throw NullReferenceException without one, while the lock and verify methods skip the change.
    /// </summary>
    public UserAccount? UserAccount { get; private set; }
    public ICollection<UserRoleMapping> UserRoles { get; private set; } = [];

    /// <summary>
    /// Null becomes an empty string, so FirstName and LastName are never null.
    /// </summary>
    public void SetFirstName(string? firstName) => FirstName = firstName ?? string.Empty;
    public void SetLastName(string? lastName) => LastName = lastName ?? string.Empty;
    /// <summary>
    /// Replaces any account already set.
    /// </summary>
    public void AddUserAccount(UserAccount account) => UserAccount = account;
    /// <summary>
    /// Appends without checking for an existing mapping to the same role.
    /// </summary>
    public void AddRole(UserRoleMapping role) => UserRoles.Add(role);

    /// <summary>
    /// Stores the string as given; no hashing happens here.
    /// </summary>
    public void UpdatePassword(string hashedPassword) => UserAccount!.Password = hashedPassword;
    /// <summary>
    /// PasswordLocked starts true on every new UserAccount, and this is the only User method that
    /// clears it.
    /// </summary>
    public void UnLockPassword() => UserAccount!.PasswordLocked = false;
    public void UnLockAccount() => SetAccountLock(false);

    public void SetAccountLock(bool locked)
    {
        // Without an account the call does nothing, so UnLockAccount is also a no-op in that case.
        if (UserAccount is not null) UserAccount.AccountLocked = locked;
    }

    /// <summary>
    /// Verifying the email activates the account and stamps when that happened.
    /// </summary>
    public void SetEmailVerified(bool verified)
    {
        // Returning when the state is unchanged keeps the first activation time, so verifying an
        // already activated account again leaves AccountActivatedOn as it was.
        if (UserAccount is null || UserAccount.AccountActivated == verified) return;
        UserAccount.AccountActivated = verified;
        // Setting false clears the stamp, so a later re-verification records a new time.
        UserAccount.AccountActivatedOn = verified ? DateTimeOffset.UtcNow : null;
    }

    /// <summary>
    /// The token expires 30 minutes after creation, so 10:00 UTC gives ExpiresOn 10:30 UTC. It is
    /// returned unattached to the user, so the caller must store it.
    /// </summary>
    public UserResetToken CreateResetCode(string code) => new(this, code, DateTimeOffset.UtcNow.AddMinutes(30));
}

public class UserAccount : BaseEntity
{
    private UserAccount() { }

    /// <summary>
    /// Stores both values as given; nothing hashes the password here.
    /// </summary>
    public UserAccount(string activationCode, string password)
    {
        ActivationCode = activationCode;
        Password = password;
    }

    public string ActivationCode { get; private set; } = string.Empty;
    public string? Password { get; set; }
    public string? OTPCode { get; private set; }
    /// <summary>
    /// New accounts start with the password locked and the account neither locked nor activated.
    /// </summary>
    public bool PasswordLocked { get; set; } = true;
    public bool AccountLocked { get; set; }
    public bool AccountActivated { get; set; }
    public DateTimeOffset? AccountActivatedOn { get; set; }

    /// <summary>
    /// Overwrites any earlier code.
    /// </summary>
    public void SetOTPCode(string code) => OTPCode = code;
}

public class UserResetToken : BaseEntity
{
    private UserResetToken() { }

    public UserResetToken(User user, string resetCode, DateTimeOffset expiresOn)
    {
        User = user;
        ResetCode = resetCode;
        ExpiresOn = expiresOn;
    }

    public User User { get; private set; } = null!;
    public string ResetCode { get; private set; } = string.Empty;
    public DateTimeOffset ExpiresOn { get; private set; }
    /// <summary>
    /// Set only by SetExpired and independent of ExpiresOn; nothing in this class compares
    /// ExpiresOn with the clock.
    /// </summary>
    public bool Expired { get; private set; }

    public void SetExpired() => Expired = true;
}

public class UserRoleMapping : BaseEntity
{
    public User User { get; private set; } = null!;
    /// <summary>
    /// Holds a UserRoleType id: 1 Administrator, 2 Subscriber, 3 User. Role stays null! until it is
    /// loaded with the mapping.
    /// </summary>
    public int RoleId { get; private set; }
    public Role Role { get; private set; } = null!;

    /// <summary>
    /// Refers to the stored role row by id, so saving the mapping never inserts the role.
    /// </summary>
    public static UserRoleMapping Create(User user, UserRoleType role) => new() { User = user, RoleId = role.Id };
}

/// <summary>
/// Not a BaseEntity, so it has an int id set from outside and no creation time or domain events.
/// </summary>
public class Role
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public ICollection<RolePermission> Permissions { get; set; } = [];
}

public class RolePermission
{
    public int Id { get; set; }
    public int RoleId { get; set; }
    public int PermissionTypeId { get; set; }
    public PermissionType PermissionType { get; set; } = null!;
}

public class PermissionType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class Plan : BaseEntity
{
    /// <summary>
    /// Starts empty and is filled only by AddFeatureTypes, which appends, so adding the same types
    /// twice lists them twice.
    /// </summary>
    private readonly List<FeatureType> featureTypes = [];

    public string? Name { get; private set; }
    public string? Description { get; private set; }
    public Money MonthlyPrice { get; private set; } = null!;
    public Money YearlyPrice { get; private set; } = null!;
    public bool IsPublic { get; private set; }
    public ICollection<PlanFeature> PlanFeatures { get; private set; } = [];

    /// <summary>
    /// New plans start private and have no stored features.
    /// </summary>
    public static Plan CreatePlan(string name, string description, Money monthlyPrice, Money yearlyPrice) =>
        new() { Name = name, Description = description, MonthlyPrice = monthlyPrice, YearlyPrice = yearlyPrice };

    public void MakePublic() => IsPublic = true;
    public void MakePrivate() => IsPublic = false;
    public void SetName(string? name) => Name = name;
    public void SetDescription(string? description) => Description = description;
    public void SetMonthlyPrice(Money price) => MonthlyPrice = price;
    public void SetYearlyPrice(Money price) => YearlyPrice = price;

    /// <summary>
    /// Feature types filled for display; they are not stored with the plan.
    /// </summary>
    public IEnumerable<FeatureType> GetFeatures() => featureTypes;
    public void AddFeatureTypes(params FeatureType[] types) => featureTypes.AddRange(types);
}

public class PlanFeature : BaseEntity
{
    /// <summary>
    /// PlanId is set from plan.Id alongside the Plan link, and FeatureType stays null! until it is
    /// loaded.
    /// </summary>
    public Guid PlanId { get; private set; }
    public Plan Plan { get; private set; } = null!;
    public int FeatureTypeId { get; private set; }
    public FeatureTypeItem FeatureType { get; private set; } = null!;
    public string FeatureKey { get; private set; } = string.Empty;
    public string? FeatureValue { get; set; }

    /// <summary>
    /// Refers to the feature type row by id, so saving never inserts the feature type.
    /// </summary>
    public static PlanFeature CreateFeature(Plan plan, FeatureTypeItem featureType, string key, string? value) =>
        new() { Plan = plan, PlanId = plan.Id, FeatureTypeId = featureType.Id, FeatureKey = key, FeatureValue = value };
}

/// <summary>
/// A stored feature type; FeatureTypeName is the CLR type that Type.GetType resolves.
/// </summary>
public class FeatureTypeItem(int id, string name)
{
    public int Id { get; private set; } = id;
    public string Name { get; private set; } = name;
    public string FeatureTypeName { get; set; } = string.Empty;
}

public class Subscription : BaseEntity
{
    public UserOrganisation Organisation { get; private set; } = null!;
    public Plan Plan { get; private set; } = null!;
    public PlanHistory? CurrentPlanHistory { get; private set; }
    /// <summary>
    /// Declared nullable but starts as an empty collection; SetCurrentPlan does not add to it.
    /// </summary>
    public ICollection<PlanHistory>? PlanHistoryRecords { get; private set; } = [];
    public DateTimeOffset StartDate { get; private set; }
    public BillingCycle BillingCycle { get; private set; }
    /// <summary>
    /// MinValue until SetNextBillingDate is called.
    /// </summary>
    public DateTimeOffset NextBillingDate { get; private set; } = DateTimeOffset.MinValue;
    public bool RequiresSetup { get; set; }

    /// <summary>
    /// The new subscription has no current history, so its first SetCurrentPlan call makes the
    /// history it creates current.
    /// </summary>
    public static Subscription CreateSubscription(UserOrganisation organisation, Plan plan, DateTimeOffset startDate, BillingCycle billingCycle) =>
        new() { Organisation = organisation, Plan = plan, StartDate = startDate, BillingCycle = billingCycle };

    /// <summary>
    /// Moves the subscription to the plan. Gives the current history when it is already for that
    /// plan, else a new history priced for the billing cycle, which becomes the current one only
    /// when there is none yet.
    /// </summary>
    public PlanHistory? SetCurrentPlan(Plan plan)
    {
        // The plan is switched before the check, so even the early return leaves Plan set to the
        // given plan.
        Plan = plan;
        // Plans are compared by id, and a current history whose Plan is not loaded never matches.
        if (CurrentPlanHistory is not null && CurrentPlanHistory.Plan?.Id == plan.Id) return CurrentPlanHistory;

        // Monthly takes the plan's MonthlyPrice and any other cycle, which here is Annually, takes
        // YearlyPrice, using the subscription's BillingCycle at the time of the call.
        var history = new PlanHistory(DateTimeOffset.UtcNow, this, plan,
            BillingCycle == BillingCycle.Monthly ? plan.MonthlyPrice : plan.YearlyPrice, BillingCycle);
        // Renewal follows the day of month of the start date, so a subscription started on the
        // 31st gives RenewalDay 31.
        history.SetRenewalDay(StartDate.Day);
        // An existing current history for another plan stays current. The returned history takes
        // over only through SetActivePlanHistory, and the old one is not ended here.
        CurrentPlanHistory ??= history;
        return history;
    }

    /// <summary>
    /// Replaces the current history without ending the previous one; EndPlan is a separate call.
    /// </summary>
    public void SetActivePlanHistory(PlanHistory planHistory) => CurrentPlanHistory = planHistory;
    public void SetBillingCycle(BillingCycle billingCycle) => BillingCycle = billingCycle;
    public void SetNextBillingDate(DateTimeOffset date) => NextBillingDate = date;
}

public class PlanHistory : BaseEntity
{
    private PlanHistory() { }

    /// <summary>
    /// The payment session of a history is its subscription's id, as the checkout summary gives it.
    /// </summary>
    public PlanHistory(DateTimeOffset startDate, Subscription subscription, Plan plan, Money money, BillingCycle billingCycle)
    {
        StartDate = startDate;
        Subscription = subscription;
        Plan = plan;
        SetMoney(money);
        BillingCycle = billingCycle;
        // Every history of one subscription therefore carries the same session id.
        PaymentSessionId = subscription.Id;
    }

    public DateTimeOffset StartDate { get; private set; }
    public DateTimeOffset? EndDate { get; private set; }
    public Subscription Subscription { get; private set; } = null!;
    public Plan Plan { get; set; } = null!;
    public Money Money { get; private set; } = null!;
    public BillingCycle BillingCycle { get; private set; }
    /// <summary>
    /// 1 until SetRenewalDay; histories created by SetCurrentPlan get the start day instead.
    /// </summary>
    public int RenewalDay { get; private set; } = 1;
    public Guid? PaymentSessionId { get; private set; }

    public void SetBillingCycle(BillingCycle billingCycle) => BillingCycle = billingCycle;
    /// <summary>
    /// The stored Money is rebuilt through Money.Create from the given amount and currency, and its
    /// Value is taken.
    /// </summary>
    public void SetMoney(Money money) => Money = Money.Create(money.Amount, money.Currency).Value;
    public void SetRenewalDay(int day) => RenewalDay = day;
    /// <summary>
    /// Stamps the current UTC time; calling it again moves the end date.
    /// </summary>
    public void EndPlan() => EndDate = DateTimeOffset.UtcNow;
}

public class Payment : BaseEntity
{
    public Subscription Subscription { get; private set; } = null!;
    public Plan Plan { get; private set; } = null!;
    public Money Amount { get; private set; } = null!;
    public string PaymentRef { get; private set; } = string.Empty;
    public bool IsPending { get; private set; }
    public BillingCycle BillingCycle { get; private set; }
    public PaymentConfig? PaymentConfig { get; private set; }
    public DateTimeOffset? CompletedOn { get; private set; }

    /// <summary>
    /// Starts with no payment config and no completion time.
    /// </summary>
    public static Payment CreatePayment(Subscription subscription, Plan plan, Money amount, string paymentRef, bool isPending, BillingCycle billingCycle) =>
        new() { Subscription = subscription, Plan = plan, Amount = amount, PaymentRef = paymentRef, IsPending = isPending, BillingCycle = billingCycle };

    public void SetPaymentConfig(PaymentConfig? paymentConfig) => PaymentConfig = paymentConfig;

    /// <summary>
    /// Clears the pending flag and stamps completion; a repeat call restamps CompletedOn.
    /// </summary>
    public void Completed()
    {
        IsPending = false;
        CompletedOn = DateTimeOffset.UtcNow;
    }
}

/// <summary>
/// A payment gateway's stored settings; Settings holds them as JSON.
/// </summary>
public class PaymentConfig : BaseEntity
{
    public string? Name { get; private set; }
    public PaymentType PaymentType { get; private set; }
    /// <summary>
    /// Defaults to an empty JSON object.
    /// </summary>
    public string Settings { get; private set; } = "{}";

    public static PaymentConfig Create(string? name, PaymentType paymentType, string settings) =>
        new() { Name = name, PaymentType = paymentType, Settings = settings };
}

public class PaymentItem : BaseEntity
{
    public string? Name { get; private set; }
    public PaymentType PaymentType { get; private set; }
    public PaymentConfig? PaymentConfig { get; private set; }
    /// <summary>
    /// IsActive and AllowSelection are set only through Create.
    /// </summary>
    public bool IsActive { get; private set; }
    public bool AllowSelection { get; private set; }

    public static PaymentItem Create(string? name, PaymentType paymentType, PaymentConfig? paymentConfig, bool isActive, bool allowSelection) =>
        new() { Name = name, PaymentType = paymentType, PaymentConfig = paymentConfig, IsActive = isActive, AllowSelection = allowSelection };
}

public class Invoice : BaseEntity
{
    public UserOrganisation Organisation { get; private set; } = null!;
    public Subscription Subscription { get; private set; } = null!;
    public PlanHistory PlanHistory { get; private set; } = null!;
    public DateTimeOffset InvoiceDate { get; private set; }
    public Money Charge { get; private set; } = null!;
    public DateTimeOffset PeriodStart { get; private set; }
    public DateTimeOffset PeriodEnd { get; private set; }
    public DateTimeOffset? DueDate { get; private set; }
    public DateTimeOffset? PaidOn { get; private set; }

    /// <summary>
    /// Due and paid dates start null, and the charge is rebuilt through Money.Create.
    /// </summary>
    public static Invoice CreateInvoice(UserOrganisation organisation, Subscription subscription, PlanHistory planHistory,
        DateTimeOffset invoiceDate, Money charge, DateTimeOffset periodStart, DateTimeOffset periodEnd) =>
        new()
        {
            Organisation = organisation, Subscription = subscription, PlanHistory = planHistory, InvoiceDate = invoiceDate,
            Charge = Money.Create(charge.Amount, charge.Currency).Value, PeriodStart = periodStart, PeriodEnd = periodEnd
        };

    /// <summary>
    /// Returns the same invoice so calls chain, as in
    /// CreateInvoice(...).SetDueDate(due).SetPaidOn(paid).
    /// </summary>
    public Invoice SetDueDate(DateTimeOffset dueDate)
    {
        DueDate = dueDate;
        return this;
    }

    public Invoice SetPaidOn(DateTimeOffset paidOn)
    {
        PaidOn = paidOn;
        return this;
    }
}

/// <summary>
/// Each row is one key with an optional value under a SettingId group. There is no parameterless
/// constructor, so every row needs all three values.
/// </summary>
public class SiteSettings : BaseEntity
{
    public SiteSettings(string settingId, string key, string? value)
    {
        SettingId = settingId;
        Key = key;
        Value = value;
    }

    public string SettingId { get; private set; }
    public string Key { get; private set; }
    public string? Value { get; private set; }
}

public class UserImportFile : BaseEntity
{
    public string FileLocation { get; private set; } = string.Empty;
    public UserOrganisation? Organisation { get; private set; }

    /// <summary>
    /// Starts with no organisation until SetOrganisation is called.
    /// </summary>
    public static UserImportFile Create(string fileLocation) => new() { FileLocation = fileLocation };

    public void SetOrganisation(UserOrganisation organisation) => Organisation = organisation;
}
