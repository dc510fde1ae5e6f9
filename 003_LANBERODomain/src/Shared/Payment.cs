using LANBERO.Shared.Enums;

namespace LANBERO.Shared.Payment.Models;

/// <summary>
/// A payment provider's settings: its name, kind and keys.
/// </summary>
public class BasePayment
{
    public string? Name { get; set; }
    public PaymentType PaymentType { get; set; }
    public string? PublicKey { get; set; }
    public string? SecretKey { get; set; }
}
