/*
 * Moves a paid subscription onto the plan named in the payment and records the change in plan
 * history. The handler loads the latest PlanHistory entry and lets the subscription build a new
 * entry for the payment's plan. When the two entries differ, it ends the old one, adds the new one
 * and marks it active. The subscription is then updated, and the unit of work is awaited for its
 * id.
 */
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Web.UseCases.Subscriptions.Specification;
using LANBERO.Domain.Guards;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Modify
{
	public class UpgradeSubscription : IRequest<Guid>
	{
		public UpgradeSubscription() { }

		public required Payment Payment { get; set; }

		public class UpgradeSubscriptionHandler : IRequestHandler<UpgradeSubscription, Guid>
		{
			private readonly IUnitOfWork unitOfWork;
			private readonly IRepository<Subscription> repository;
			private readonly IRepository<PlanHistory> planHistoryRepository;

			public UpgradeSubscriptionHandler(IUnitOfWork unitOfWork)
			{
				this.unitOfWork = unitOfWork;
				repository = unitOfWork.GetRepository<Subscription>();
				planHistoryRepository = unitOfWork.GetRepository<PlanHistory>();
			}

			public async Task<Guid> Handle(UpgradeSubscription request, CancellationToken cancellationToken)
			{
				var subscription = request.Payment.Subscription;

				// The specification orders history by StartDate descending, so FirstAsync yields
				// the most recently started entry.
				var oldPlan = await planHistoryRepository.FirstAsync(new GetCurrentPlanHistorySpecification(subscription.Id));
				Guard.Against.Null(oldPlan);


				var newPlan = subscription.SetCurrentPlan(request.Payment.Plan);
				Guard.Against.Null(newPlan);
				if (!oldPlan.Equals(newPlan))
				{
					oldPlan?.EndPlan();

					if (oldPlan != null)
					{
						planHistoryRepository.Update(oldPlan);
					}

					if (newPlan != null)
					{
						await planHistoryRepository.Add(newPlan);
						subscription.SetActivePlanHistory(newPlan);
					}
				}

				// The subscription is updated even when the plan is unchanged and no history entry
				// was touched.
				repository.Update(subscription);

				return (await unitOfWork.For(subscription.Id)).Value;

			}
		}
	}
}
