/*
 * Subscription specification that matches a single id or, when built with no argument, every
 * subscription. Both constructors add Plan and CurrentPlanHistory as includes.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Specification
{
	public class SubscriptionSpecification : BaseSpecification<Subscription>
	{
		public SubscriptionSpecification(Guid id)
			: base(x => x.Id == id)
		{
			Include();
		}

		public SubscriptionSpecification()
			: base()
		{
			Include();
		}

		private void Include()
		{
			AddInclude(nameof(Subscription.Plan));
			AddInclude(nameof(Subscription.CurrentPlanHistory));
		}

	}
}
