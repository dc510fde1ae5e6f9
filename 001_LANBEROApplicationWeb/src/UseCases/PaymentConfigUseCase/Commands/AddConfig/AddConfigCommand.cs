/*
 * Saves a payment gateway configuration. The handler maps the incoming gateway model to a
 * PaymentConfig entity, adds it to the repository and finishes through the unit of work. It
 * returns the same gateway object it received, not anything read back. The validator only requires
 * the gateway to be present.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Common.Payment;
using FluentValidation;
using LANBERO.GenericDomain.Entities;
using MediatR;

namespace LANBERO.Application.Web.UseCases.PaymentConfigUseCase.Commands.AddConfig;

public class AddConfigCommand : IRequest<PaymentGateway>
{
    public required PaymentGateway PaymentGateway { get; set; }

    public class AddConfigCommandHandler : BaseRequestHandler<AddConfigCommand, PaymentGateway, PaymentConfig>
    {
        private readonly IPaymentGatewayMapper paymentGatewayMapper;
        public AddConfigCommandHandler(IUnitOfWork unitOfWork, IPaymentGatewayMapper paymentGatewayMapper) : base(unitOfWork)
        {
            this.paymentGatewayMapper = paymentGatewayMapper;
        }

        protected override async Task<PaymentGateway> HandleRequest(AddConfigCommand request, CancellationToken cancellationToken)
        {
            // The mapper is injected, so the entity's shape depends on its implementation for the
            // given gateway.
            var paymentconfig = paymentGatewayMapper.Map(request.PaymentGateway);

            await repository.Add(paymentconfig);
            await unitOfWork.For(Result.GetResult);

            return request.PaymentGateway;
        }

    }

}
public class AddConfigCommandValidator : AbstractValidator<AddConfigCommand>
{
    public AddConfigCommandValidator()
    {
        RuleFor(x => x.PaymentGateway)
            .NotNull();
    }
}
