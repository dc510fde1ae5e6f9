/*
 * Overwrites an existing plan's visibility, name, description and both prices from a PlanDTO, then
 * saves it. The handler loads the plan by id and throws ValidationException when none exists. It
 * then applies the domain setters, marks the plan updated and commits through ResultExtensions.For
 * with the plan's id. UpdatePlanCommandValidator uses the same text lengths and price bounds as
 * AddPlanValidation, and also requires an id.
 */
using FluentValidation;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Plans;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Application.Web.UseCases.Plans.Create
{
    public class UpdatePlanCommand : IRequest
    {
        public required PlanDTO PlanDTO { get; set; }
        public class UpdatePlanCommandHandler(IUnitOfWork unitOfWork) : BaseRequestHandler<UpdatePlanCommand, Plan>(unitOfWork)
        {
            protected async override Task HandleRequest(UpdatePlanCommand request, CancellationToken cancellationToken)
            {
                // The lookup is by id alone and does not include features; this handler leaves a
                // plan's features as they are.
                var plan = await repository.SingleAsync(request.PlanDTO.Id);

                // A missing plan surfaces as the application's ValidationException, not the plain
                // Exception that StoreFeatures throws.
                if (plan is null)
                    throw new ValidationException("Plan does not exist");

                if (request.PlanDTO.IsPublic)
                {
                    plan.MakePublic();
                }
                else
                {
                    plan.MakePrivate();
                }

                plan.SetName(request.PlanDTO.Name);
                plan.SetDescription(request.PlanDTO.Description);
                // Both the amount and the currency come from the DTO, so sending 9.99 with a
                // different currency code replaces the stored price entirely.
                plan.SetMonthlyPrice(Money.Create(request.PlanDTO.MonthlyPrice, request.PlanDTO.MonthlyCurrency).Value);
                plan.SetYearlyPrice(Money.Create(request.PlanDTO.YearlyPrice, request.PlanDTO.YearlyCurrency).Value);
                repository.Update(plan);
                
                // The commit result carries the plan's id as its Guid value.
                await ResultExtensions.For(Result<Guid>.GetResult, unitOfWork, plan.Id);
            }
        }
    }

    public class UpdatePlanCommandValidator : AbstractValidator<UpdatePlanCommand>
    {
        public UpdatePlanCommandValidator()
        {
            RuleFor(x => x.PlanDTO).NotNull();
            // NotEmpty on a Guid rejects Guid.Empty, so an unset id fails validation before the
            // handler runs.
            RuleFor(x => x.PlanDTO.Id).NotEmpty();
            RuleFor(x => x.PlanDTO.Description).NotEmpty().MaximumLength(250);
            RuleFor(x => x.PlanDTO.Name).NotEmpty().MaximumLength(150);
            RuleFor(x => x.PlanDTO.MonthlyCurrency).NotEmpty().MaximumLength(3);
            RuleFor(x => x.PlanDTO.YearlyCurrency).NotEmpty().MaximumLength(3);
            RuleFor(x => x.PlanDTO.MonthlyPrice).GreaterThanOrEqualTo(0);
            RuleFor(x => x.PlanDTO.YearlyPrice).GreaterThanOrEqualTo(0);
        }
    }
}
