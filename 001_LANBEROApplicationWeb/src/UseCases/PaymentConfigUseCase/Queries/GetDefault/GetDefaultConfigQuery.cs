/*
 * Returns the stored payment gateway configuration: the handler reads the single PaymentConfig row
 * with a filter that accepts everything, throws when there is none, and builds the gateway model
 * through the mapper's factory.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.Guards;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Common.Payment;
using FluentValidation;
using LANBERO.GenericDomain.Entities;
using MediatR;

namespace LANBERO.Application.Web.UseCases.PaymentConfigUseCase.Queries.GetDefault;

public class GetDefaultConfigQuery : IRequest<PaymentGateway>
{
    public class GetDefaultConfigQueryHandler : BaseRequestHandler<GetDefaultConfigQuery, PaymentGateway, PaymentConfig>
    {
        private readonly IPaymentGatewayMapper paymentGatewayMapper;

        public GetDefaultConfigQueryHandler(IUnitOfWork unitOfWork, IPaymentGatewayMapper paymentGatewayMapper) : base(unitOfWork)
        {
            this.paymentGatewayMapper = paymentGatewayMapper;
        }

        protected override async Task<PaymentGateway> HandleRequest(GetDefaultConfigQuery request, CancellationToken cancellationToken)
        {          
            // The filter accepts every row, so SingleAsync alone decides which config comes back
            // and what happens when there are several.
            var config = await repository.SingleAsync(x => true);

            if (config is null) 
                throw new ArgumentNullException(nameof(config));

            return paymentGatewayMapper.Factory.Create(config);
        }

    }
}
