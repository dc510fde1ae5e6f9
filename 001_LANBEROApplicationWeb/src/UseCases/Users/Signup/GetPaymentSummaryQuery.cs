/*
 * Builds the payment summary for one subscription of an organisation. The handler first loads the
 * organisation, then the subscription matching both the organisation id and SessionId, with its
 * plan and current plan history included. It copies the plan, price and organisation name into a
 * PaymentSummaryResponse. If either lookup comes back null, it throws a plain Exception.
 */
using MediatR;
using LANBERO.Application.Common.Specifications;
using LANBERO.Application.Common.Requests;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common;
using LANBERO.Shared.DTOs;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class GetPaymentSummaryQuery : IRequest<PaymentSummaryResponse>
{
    public Guid OrgId { get; set; }
    public Guid SessionId { get; set; }

    public class GetPaymentSummaryHandler : RequestHandler<GetPaymentSummaryQuery, Subscription, PaymentSummaryResponse>
    {
        public GetPaymentSummaryHandler( IUnitOfWork unitOfWork) : base(unitOfWork)
        { }

        protected override async Task<PaymentSummaryResponse> HandleRequest(GetPaymentSummaryQuery request, CancellationToken cancellationToken)
        {
            var organisation = await unitOfWork.GetRepository<UserOrganisation>().SingleAsync(request.OrgId);
            if (organisation == null)
            {
                throw new Exception("No subscription found");
            }

            // SessionId is matched against the subscription's own id, the same value
            // SelectPlanCommand returns.
            var specification = new GenericSpecification<Subscription>(x => x.Organisation.Id == request.OrgId && x.Id == request.SessionId);
            specification.AddIncludes("Plan", "CurrentPlanHistory");
            var subscription = await repository.SingleAsync(specification);

            if (subscription == null )
            {
                throw new Exception("No subscription found");
            }

            return new PaymentSummaryResponse()
            {
                Currency = subscription.CurrentPlanHistory?.Money.Currency ?? string.Empty, 
                BillingCycle = subscription.BillingCycle, 
                Description = subscription.Plan.Description, 
                Organisation = organisation.Name, 
                Title = subscription.Plan.Name, 
                PlanId = subscription.Plan.Id, 
                Price = subscription.CurrentPlanHistory?.Money.Amount ?? 0.0m, 
                Sessionid = subscription.Id 
            };
        }
    }
}
