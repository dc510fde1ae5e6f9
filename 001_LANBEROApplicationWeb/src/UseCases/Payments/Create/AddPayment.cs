/*
 * Records a payment for a user's plan and returns a generated payment reference. The handler loads
 * the user with subscription data, the plan and the payment config, and throws NotFoundException
 * if any of them is missing. It then builds a Money amount, generates a "PAY" reference and
 * creates the payment against the user's organisation subscription. It links the config, adds the
 * payment and returns the reference through the unit of work. The validator requires all three ids
 * and a currency of at most three characters, and it allows a zero charge.
 */
using System;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.UseCases.Users.Specification;
using LANBERO.GenericDomain.Entities;
using LANBERO.Domain.ValueObjects;
using Utilities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Payments.Create;
public class AddPayment : IRequest<string>
{
    public decimal Charge { get; set; }
    public string? Currency { get; set; }
    public Guid UserId { get; set; }
    public Guid PlanId { get; set; }
    public bool IsPending { get; set; }
    public BillingCycle BillingCycle { get; set; }
    public Guid PaymentConfigId { get; set; }
    public class AddPaymentHandler : IRequestHandler<AddPayment, string>
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly IRepository<Payment> repository;
        private readonly IRepository<User> userRepository;
        private readonly IRepository<Plan> planRepository;
        private readonly IRepository<PaymentConfig> paymentConfigRepository;

        public AddPaymentHandler(IUnitOfWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
            repository = unitOfWork.GetRepository<Payment>(false);
            userRepository = unitOfWork.GetRepository<User>(false);
            planRepository = unitOfWork.GetRepository<Plan>(false);
            paymentConfigRepository = unitOfWork.GetRepository<PaymentConfig>(false);
        }

        public async Task<string> Handle(AddPayment request, CancellationToken cancellationToken)
        {

            var userInfo = await userRepository.SingleAsync(new UserWithSubscriptionSpecification(x => x.Id == request.UserId));
            var planInfo = await planRepository.SingleAsync(request.PlanId);
            var paymentConfig = await paymentConfigRepository.SingleAsync(request.PaymentConfigId);
            // All three lookups run before this check, so a missing user, plan or config is
            // reported with the same exception.
            if (userInfo == null || planInfo == null || paymentConfig == null)
            {
                throw new NotFoundException();
            }

            // Value is read straight from the Money result; the validator's currency and
            // non-negative charge rules are the only checks applied before this point.
            var amount = Money.Create(request.Charge, request.Currency).Value;
            var paymentRef = CodeGeneratorUtility.GetCode("PAY", 14, true, 4);

            var payment = Payment.CreatePayment(userInfo.Organisation.Subscription, planInfo, amount, paymentRef, request.IsPending, request.BillingCycle);
            payment.SetPaymentConfig(paymentConfig);

            await repository.Add(payment);

            // The caller gets the generated reference, not a payment id, as the handle for the new
            // payment.
            return (await unitOfWork.For(Result.GetResult, paymentRef)).Value;
        }
    }
}

public class AddPaymentValidation : AbstractValidator<AddPayment>
{
    public AddPaymentValidation()
    {
        RuleFor(x => x.PlanId).NotEmpty();
        RuleFor(x => x.UserId).NotEmpty();
        RuleFor(x => x.PaymentConfigId).NotEmpty();
        RuleFor(x => x.Currency).NotEmpty().MaximumLength(3);
        RuleFor(x => x.Charge).GreaterThanOrEqualTo(0);
    }
}
