/*
 * Creates a payment item. The handler maps the request's payment settings through the injected
 * mapper. It builds a PaymentItem from that mapped config plus the name, type, active flag and
 * selection flag, adds it and finishes through the unit of work. The request returns no value.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Common.Payment;
using LANBERO.GenericDomain.Entities;
using MediatR;
using LANBERO.Shared.Enums;
using LANBERO.Shared.Payment.Models;

namespace LANBERO.Application.Web.UseCases.PaymentConfiguration.Commands;

public class CreatePaymentItem : IRequest
{
    public bool IsActive { get; set; }
    public string? Name { get; set; }
    public PaymentType PaymentType { get; set; }
    public bool AllowSelection { get; set; }
    public BasePayment PaymentConfig { get; set; }


    public class CreatePaymentConfigHandler : BaseRequestHandler<CreatePaymentItem, PaymentItem>
    {
        private readonly IPaymentConfigMapper paymentMapper;

        public CreatePaymentConfigHandler(IUnitOfWork unitOfWork, IPaymentConfigMapper paymentMapper) : base(unitOfWork)
        {
            this.paymentMapper = paymentMapper;
        }

        protected override async Task HandleRequest(CreatePaymentItem request, CancellationToken cancellationToken)
        {
            var paymentConfig = paymentMapper.Map(request.PaymentConfig);

            // Name may be null here; how a null name is handled is decided inside
            // PaymentItem.Create.
            PaymentItem paymentItem = PaymentItem.Create(request.Name, request.PaymentType, paymentConfig, request.IsActive, request.AllowSelection);

            await repository.Add(paymentItem);
            await unitOfWork.For(Result.GetResult);
        }
    }
}

public class UpdatePaymentConfig
{
}
