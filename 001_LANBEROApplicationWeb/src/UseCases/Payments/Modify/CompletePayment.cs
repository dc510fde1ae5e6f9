/*
 * Completes a payment identified by its reference. The handler opens a transaction and loads the
 * matching payment with its plan and subscription. It marks the payment completed, attaches a
 * completion event and stages the update. It builds the result through the unit of work, then
 * commits. Any exception rolls back, is logged and yields null instead of propagating. A validator
 * rejects empty references beforehand.
 */
using FluentValidation;
using MediatR;
using LANBERO.Domain.Web.Events;
using LANBERO.Application.Common;
using LANBERO.Application.Web.UseCases.Payments.Specification;
using LANBERO.Domain.Guards;
using LANBERO.Domain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace LANBERO.Application.Web.UseCases.Payments.Modify;

public class CompletePayment : IRequest<string>
{
    public string PaymentRef { get; set; }

    public class CompletePaymentHandler : IRequestHandler<CompletePayment, string>
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly IRepository<GenericDomain.Entities.Payment> repository;
        private readonly ILogger<CompletePayment> logger;

        public CompletePaymentHandler(IUnitOfWork unitOfWork, ILogger<CompletePayment> logger)
        {
            this.unitOfWork = unitOfWork;
            this.logger = logger;
            this.repository = unitOfWork.GetRepository<GenericDomain.Entities.Payment>(false);
        }

        public async Task<string> Handle(CompletePayment request, CancellationToken cancellationToken)
        {
            // The using declaration disposes the transaction when Handle returns, whether it
            // commits or fails.
            using var transaction = unitOfWork.BeginTransaction();
            try
            {
                GenericDomain.Entities.Payment payment = await repository.SingleAsync(new PaymentCompletionSpecification(request.PaymentRef));
                Guard.Against.Null(payment, "value");

                payment?.Completed();

                // Added after Completed, so the event carries the payment in its completed state.
                payment?.AddDomainEvent(new PaymentCompletedEvent(payment));

                repository.Update(payment);

                Result<string> commit = await Result<string>.GetResult.For<string>(unitOfWork, request.PaymentRef);

                // Commits only after the result is built; a failure here still reaches the catch
                // and rolls back.
                await transaction.CommitAsync(cancellationToken);

                return commit.Value;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                logger.LogError(ex, "Request {Name} failed: {Message}", nameof(CompletePayment), ex.Message);
            }

            // Null is the only failure signal callers receive.
            return null;
        }
    }
}
public class CompletePaymentValidation : AbstractValidator<CompletePayment>
{
    public CompletePaymentValidation() => RuleFor(x => x.PaymentRef).NotEmpty();
}
