/*
 * Records an organisation's choice of plan and billing cycle in one transaction and returns the
 * subscription id. There are three paths: create a subscription when the organisation has none,
 * switch plans when the chosen plan differs, or change only the cycle. When neither the plan nor
 * the cycle changed, nothing is staged but the transaction still commits. Any exception rolls back
 * and is rethrown, and the transaction is disposed in every case.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MediatR;
using LANBERO.Application.Common.Requests;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Specifications;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class SelectPlanCommand : IRequest<Guid>
{
    public Guid PlanId { get; set; }
    public Guid OrgId { get; set; }
    public BillingCycle Cycle { get; set; }

    public class SelectPlanHandler : RequestHandler<SelectPlanCommand, Subscription, Guid>
    {
        public SelectPlanHandler( IUnitOfWork unitOfWork) : base(unitOfWork) { }

        protected override async Task<Guid> HandleRequest(SelectPlanCommand request, CancellationToken cancellationToken)
        {
            var transaction = unitOfWork.BeginTransaction();

            try
            {
                var organisation = await unitOfWork.GetRepository<UserOrganisation>().SingleAsync( request.OrgId );
                if (organisation == null) { throw new Exception("No subscription found"); }

                var plan = await unitOfWork.GetRepository<Plan>().SingleAsync(request.PlanId);
                if (plan == null) { throw new Exception("Unknown plan"); }

                // Matches on the organisation id alone. Plan and CurrentPlanHistory are included
                // because the branch checks and UpdatePlanHistoryAsync both read them.
                var specification = new GenericSpecification<Subscription>((x) => x.Organisation.Id == request.OrgId);
                specification.AddIncludes("Plan","CurrentPlanHistory");

                var subscription = await repository.SingleAsync(specification);
                if (subscription == null)
                {
                    // A new subscription starts with RequiresSetup set. That makes
                    // UpdatePlanHistoryAsync rewrite an existing current history in place instead
                    // of ending it and adding another.
                    subscription = Subscription.CreateSubscription( organisation, plan, DateTimeOffset.UtcNow, request.Cycle);
                    subscription.RequiresSetup = true;

                    await repository.Add(subscription);

                    // Result runs once with the new subscription's id, before the plan history
                    // that references it is created, and again after the history is added.
                    await unitOfWork.Result( subscription.Id );
                    await UpdatePlanHistoryAsync(subscription, request.Cycle);
                    await unitOfWork.Result();
                }
                else if (plan.Id != subscription.Plan.Id) {
                    subscription.SetCurrentPlan(plan);
                    await UpdatePlanHistoryAsync(subscription, request.Cycle);
                    repository.Update(subscription);
                    await unitOfWork.Result();
                }
                else if (request.Cycle != subscription.BillingCycle) {
                    await UpdatePlanHistoryAsync(subscription, request.Cycle);
                    repository.Update(subscription);
                    await unitOfWork.Result();
                }

                await transaction.CommitAsync(cancellationToken);

                return subscription.Id;
            }
            catch( Exception )
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Aligns the plan history with the subscription's current plan and the given cycle. While
        /// RequiresSetup is set and a current history exists, that history is rewritten in place
        /// and no new row is added. Otherwise the current history, if any, is ended. A new history
        /// starting now is then created, made the active one and added to its repository.
        /// </summary>
        private async Task UpdatePlanHistoryAsync(Subscription subscription, BillingCycle billingCycle)
        {
            if (subscription.CurrentPlanHistory != null && subscription.RequiresSetup)
            {
                subscription.CurrentPlanHistory.Plan = subscription.Plan;
                subscription.CurrentPlanHistory.SetBillingCycle(billingCycle);

                subscription.SetBillingCycle(billingCycle);
                // Any cycle other than Monthly is priced with YearlyPrice.
                subscription.CurrentPlanHistory.SetMoney(billingCycle == BillingCycle.Monthly? subscription.Plan.MonthlyPrice : subscription.Plan.YearlyPrice);

                unitOfWork.GetRepository<PlanHistory>().Update(subscription.CurrentPlanHistory);

                return;
            }
            
            if (subscription.CurrentPlanHistory != null)
            {
                subscription.CurrentPlanHistory.EndPlan();
                unitOfWork.GetRepository<PlanHistory>().Update(subscription.CurrentPlanHistory);
            }

            // The constructor receives MonthlyPrice, but SetMoney two lines below replaces it with
            // the price for the chosen cycle.
            var planHistory = new PlanHistory(DateTimeOffset.UtcNow, subscription, subscription.Plan, subscription.Plan.MonthlyPrice, billingCycle);
            // A subscription whose StartDate falls on the 31st gets renewal day 31.
            planHistory.SetRenewalDay( subscription.StartDate.Day );
            planHistory.SetMoney( billingCycle == BillingCycle.Monthly ? subscription.Plan.MonthlyPrice : subscription.Plan.YearlyPrice);
            
            subscription.SetBillingCycle(billingCycle);
            subscription.SetActivePlanHistory(planHistory);

            await unitOfWork.GetRepository<PlanHistory>().Add(planHistory);
        }
    }
}
