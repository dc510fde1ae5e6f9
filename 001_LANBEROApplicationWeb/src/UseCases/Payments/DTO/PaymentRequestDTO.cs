/*
 * Carries a payment request's charge, currency, plan, pending flag and billing cycle between
 * layers.
 */
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Payments.DTO;

public class PaymentRequestDTO
{
    public decimal Charge { get; set; }
    public required string Currency { get; set; }
    public Guid PlanId { get; set; }
    public bool IsPending { get; set; }
    public BillingCycle BillingCycle { get; set; }
}
