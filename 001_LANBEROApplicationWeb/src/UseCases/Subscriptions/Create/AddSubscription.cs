/*
 * Creates a subscription for an organisation on a chosen plan. The handler loads the plan, builds
 * the subscription with the start date and billing cycle, and sets the plan as current. It then
 * flags the subscription for setup, stages it together with any resulting plan history, and
 * returns the new id through ResultExtensions.For. A validator checks the organisation, plan id
 * and start date.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Specifications;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Create;

public class AddSubscription : IRequest<Guid>
{
  public UserOrganisation UserOrganisation { get; set; }
  public Guid PlanId { get; set; }
  public DateTimeOffset StartDate { get; set; }
  public BillingCycle BillingCycle { get; set; }

  public class AddSubscriptionHandler : IRequestHandler<AddSubscription, Guid>
  {
    private readonly IUnitOfWork unitOfWork;
    private readonly IRepository<Subscription> repository;
    private readonly IRepository<Plan> planRepository;
    private readonly IRepository<PlanHistory> planHistoryRepository;

    public AddSubscriptionHandler(IUnitOfWork unitOfWork)
    {
      this.unitOfWork = unitOfWork;
      repository = unitOfWork.GetRepository<Subscription>();
      planRepository = unitOfWork.GetRepository<Plan>();
      planHistoryRepository = unitOfWork.GetRepository<PlanHistory>();
    }

    public async Task<Guid> Handle(AddSubscription request, CancellationToken cancellationToken)
    {
      var organisation = request.UserOrganisation;
      var selectedPlan = await planRepository.SingleAsync(request.PlanId);

      var subscription = Subscription.CreateSubscription(organisation, selectedPlan, request.StartDate, request.BillingCycle);

      // SetCurrentPlan may return no history record; only a non-null one is stored below.
      var planHistory = subscription.SetCurrentPlan(selectedPlan);

      subscription.RequiresSetup = true;

      await repository.Add(subscription);

      if (planHistory is not null)
      {
        await planHistoryRepository.Add(planHistory);
      }

      // The unit of work shared by all three repositories is passed to ResultExtensions.For with
      // the subscription id, and the Value of its result is returned.
      return (await ResultExtensions.For(Result<Guid>.GetResult, unitOfWork, subscription.Id)).Value;
    }
  }
}

public class AdSubscriptionValidation : AbstractValidator<AddSubscription>
{
  public AdSubscriptionValidation()
  {
    RuleFor(x => x.UserOrganisation)
        .NotNull();

    RuleFor(x => x.PlanId)
        .NotEmpty();

    // The allowed window runs from one day before to three months after UtcNow, with UtcNow read
    // when this validator is constructed.
    RuleFor(x => x.StartDate)
        .NotEmpty()
        .GreaterThanOrEqualTo(DateTimeOffset.UtcNow.AddDays(-1))
        .LessThanOrEqualTo(DateTimeOffset.UtcNow.AddMonths(3));
  }
}
