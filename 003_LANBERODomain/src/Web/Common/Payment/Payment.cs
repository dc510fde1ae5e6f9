/*
 * Contracts for converting a payment gateway's settings into a PaymentConfig and back. The gateway
 * mapper builds the config and exposes the factory that rebuilds a gateway from one.
 */
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Payment.Models;

namespace LANBERO.Domain.Web.Common.Payment;

/// <summary>
/// A payment gateway's settings as a caller sends them.
/// </summary>
public class PaymentGateway : BasePayment
{
    public bool IsDefault { get; set; }
}

public interface IPaymentGatewayFactory
{
    PaymentGateway Create(PaymentConfig config);
}

public interface IPaymentGatewayMapper
{
    IPaymentGatewayFactory Factory { get; }

    PaymentConfig Map(PaymentGateway paymentGateway);
}

public interface IPaymentConfigMapper
{
    PaymentConfig Map(BasePayment payment);
}
