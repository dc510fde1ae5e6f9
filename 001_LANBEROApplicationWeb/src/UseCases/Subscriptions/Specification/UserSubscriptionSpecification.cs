/*
 * Subscription specification whose private Include helper adds the Plan navigation as an include.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Specification
{
	public class UserSubscriptionSpecification : BaseSpecification<Subscription>
	{
		private void Include()
		{
			AddInclude(nameof(Subscription.Plan));
		}
	}
}
