/*
 * Matches the payment whose non-null PaymentRef equals the given reference, so a null reference
 * matches nothing, and eagerly loads its Plan and Subscription.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Payments.Specification;

public class PaymentCompletionSpecification : BaseSpecification<Payment>
{
    public PaymentCompletionSpecification(string paymentRef) : base(x => x.PaymentRef != null && x.PaymentRef == paymentRef)
    {
        AddInclude("Plan");
        AddInclude("Subscription");
    }
}
