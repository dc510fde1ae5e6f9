/*
 * Creates a plan with a monthly and a yearly price, each in its own currency, sets its visibility,
 * saves it and returns it mapped to PlanDTO. AddPlanHandler builds the two Money values, calls
 * Plan.CreatePlan, applies MakePublic or MakePrivate, adds the plan through the Plan repository
 * and commits through ResultExtensions.For before mapping. AddPlanValidation holds the field
 * limits for the command.
 */
using AutoMapper;
using FluentValidation;
using LANBERO.Application.Common;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Plans;

namespace LANBERO.Application.Web.UseCases.Plans.Create
{
    public class AddPlanCommand : IRequest<PlanDTO>
    {
        public required string PlanName { get; set; }

        public required string PlanDescription { get; set; }

        public required decimal MonthlyCharge { get; set; }

        public required string Currency { get; set; }

        public required decimal YearlyCharge { get; set; }

        public required string YearlyCurrency{ get; set; }

        public bool IsPublic { get; set; }

        public class AddPlanHandler(IUnitOfWork unitOfWork, IMapper mapper) : IRequestHandler<AddPlanCommand, PlanDTO>
        {
            private readonly IRepository<Plan> repository = unitOfWork.GetRepository<Plan>();
            private readonly IUnitOfWork unitOfWork = unitOfWork;
            private readonly IMapper mapper = mapper;

            public async Task<PlanDTO> Handle(AddPlanCommand request, CancellationToken cancellationToken)
            {
                // Each charge is paired with its own currency code, so a plan can be 10 in one
                // currency monthly and 100 in another yearly; the Money is read from the create
                // result's Value.
                var monthlyCharge = Money.Create(request.MonthlyCharge, request.Currency).Value;
                var yearlyCharge = Money.Create(request.YearlyCharge, request.YearlyCurrency).Value;
                var plan = Plan.CreatePlan(request.PlanName, request.PlanDescription,
                    monthlyCharge, yearlyCharge);
                
                // Visibility is always set explicitly, in both branches, from the request flag.
                if (request.IsPublic)
                {
                    plan.MakePublic();
                } 
                else
                {
                    plan.MakePrivate();
                }

                await repository.Add(plan);
                
                // Nothing is persisted until this commit; the add above only queues the plan.
                await ResultExtensions.For(Result.GetResult, unitOfWork);
                
                return mapper.Map<PlanDTO>(plan);
            }
        }
    }
 
    /// <summary>
    /// Currency codes must be non-empty and at most 3 characters. Charges of 0 pass because the
    /// bound is inclusive, which permits free plans such as the one GetDefaultPlan looks for.
    /// </summary>
    public class AddPlanValidation : AbstractValidator<AddPlanCommand>
    {
        public AddPlanValidation()
        {
            RuleFor(x => x.YearlyCurrency).NotEmpty().MaximumLength(3);
            RuleFor(x => x.YearlyCharge).GreaterThanOrEqualTo(0);
            RuleFor(x => x.Currency).NotEmpty().MaximumLength(3);
            RuleFor(x => x.MonthlyCharge).GreaterThanOrEqualTo(0);
            RuleFor(x => x.PlanDescription).NotEmpty().MaximumLength(250);
            RuleFor(x => x.PlanName).NotEmpty().MaximumLength(150);
        }
    }
}
