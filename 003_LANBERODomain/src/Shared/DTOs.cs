/*
 * Plain data shapes, grouped by namespace, that carry pricing, invoices, payment summaries,
 * sign-up settings, clients, tenants, subscriptions, users, plans and a payment session status
 * between layers. None of them has behaviour, and most properties are nullable or have defaults.
 */
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Users;
using LANBERO.Shared.Enums;

namespace LANBERO.Shared.DTOs
{
    public class PricingDTO
    {
        public Guid Id { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// One currency applies to both prices below.
        /// </summary>
        public string? Currency { get; set; }
        public decimal MonthlyPrice { get; set; }
        public decimal YearlyPrice { get; set; }
        /// <summary>
        /// FeatureType.GetDisplay produces these entries, so a UserLimit feature with MaxUsers 5
        /// shows as "Up to 5 users".
        /// </summary>
        public IEnumerable<PricingFeatureResponse> Features { get; set; } = [];
    }

    public class PricingFeatureResponse
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
    }

    public class InvoiceResponse
    {
        public Guid Id { get; set; }
        public decimal Amount { get; set; }
        public string? Currency { get; set; }
        public DateTimeOffset InvoiceDate { get; set; }
        public DateTimeOffset PeriodStart { get; set; }
        public DateTimeOffset PeriodEnd { get; set; }
        /// <summary>
        /// DueDate and PaidOn are null when the invoice has none, as on Invoice.
        /// </summary>
        public DateTimeOffset? DueDate { get; set; }
        public DateTimeOffset? PaidOn { get; set; }
    }

    public class PaymentSummaryResponse
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Organisation { get; set; }
        public string? Currency { get; set; }
        public decimal Price { get; set; }
        public BillingCycle BillingCycle { get; set; }
        public Guid PlanId { get; set; }
        public Guid Sessionid { get; set; }
    }

    /// <summary>
    /// The sign-up settings, filled from the SiteSettings rows of SettingId "SignUpSetting".
    /// </summary>
    public class SignUpSetting
    {
        public string? SignUpView { get; set; }
    }
}

namespace LANBERO.Shared.DTOs.Clients
{
    public class ClientDTO
    {
        public Guid Id { get; set; }
        public string? OrganisationName { get; set; }
        public Guid ParentOrganisationAdminId { get; set; }
    }
}

namespace LANBERO.Shared.DTOs.Tenants
{
    public class TenantDTO
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? ExternalId { get; set; }
        public string? PlanName { get; set; }
        public string? Currency { get; set; }
        /// <summary>
        /// SubscriptionFees is a plain decimal; its currency travels separately in Currency.
        /// </summary>
        public decimal SubscriptionFees { get; set; }
        public BillingCycle BillingCycle { get; set; }
        public DateTimeOffset CreatedOn { get; set; }
        public UserDTO? Admin { get; set; }
    }

    public class SubscriptionDTO
    {
        public Guid Id { get; set; }
        public string? PlanName { get; set; }
        public string? PlanDescription { get; set; }
        public decimal SubscriptionFees { get; set; }
        public BillingCycle BillingCycle { get; set; }
        public DateTimeOffset StartDate { get; set; }
        /// <summary>
        /// Not nullable, matching Subscription, whose unset value is DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset NextBillingDate { get; set; }
        /// <summary>
        /// Mirrors the flag of the same name on Subscription.
        /// </summary>
        public bool RequiresSetup { get; set; }
    }
}

namespace LANBERO.Shared.DTOs.Users
{
    public class UserDTO
    {
        public Guid Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public bool EmailVerified { get; set; }
        public bool AccountLocked { get; set; }
        /// <summary>
        /// Roles is null rather than empty unless a list is set.
        /// </summary>
        public List<string>? Roles { get; set; }
    }
}

namespace LANBERO.Shared.DTOs.Plans
{
    public class PlanDTO
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// The monthly and yearly prices each keep their own currency, matching the plan's two
        /// Money values.
        /// </summary>
        public decimal MonthlyPrice { get; set; }
        public string? MonthlyCurrency { get; set; }
        public decimal YearlyPrice { get; set; }
        public string? YearlyCurrency { get; set; }
        public bool IsPublic { get; set; }
        public List<PlanFeatureDTO> PlanFeatures { get; set; } = [];
    }

    public class PlanFeatureDTO
    {
        /// <summary>
        /// FeatureTypeId matches FeatureTypeItem.Id, and Feature can carry the whole item alongside
        /// it.
        /// </summary>
        public int FeatureTypeId { get; set; }
        public string? FeatureKey { get; set; }
        /// <summary>
        /// FeatureKey and FeatureValue mirror PlanFeature's key and text value.
        /// </summary>
        public string? FeatureValue { get; set; }
        public FeatureTypeItem? Feature { get; set; }
    }
}

namespace LANBERO.Shared.DTOs.Stripe
{
    public class PaymentSessionStatusRequest
    {
        /// <summary>
        /// SessionId is a Guid, while PaymentIntentId is free text that defaults to empty.
        /// </summary>
        public Guid SessionId { get; set; }
        public string PaymentIntentId { get; set; } = string.Empty;
    }
}
