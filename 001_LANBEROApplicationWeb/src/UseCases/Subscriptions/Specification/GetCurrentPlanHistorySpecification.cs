/*
 * Selects plan history entries for one subscription, ordered by StartDate with the newest first,
 * so the first result is the current plan.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Specification
{
	public class GetCurrentPlanHistorySpecification : BaseSpecification<PlanHistory>
	{
		public GetCurrentPlanHistorySpecification(Guid subscriptionId)
			: base(x => x.Subscription.Id == subscriptionId)
		{
			Include();
		}

		private void Include()
		{
			ApplyOrderByDescending(x => x.StartDate);
		}
	}
}
