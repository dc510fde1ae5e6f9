/*
 * Infrastructure services. An email sender builds HTML from encoded pieces and delivers it over
 * SMTP or into a pickup folder. A signing-key provider reads configuration, and two mappers keep
 * payment settings as JSON on PaymentConfig rows.
 */
using System.Net;
using System.Net.Mail;
using System.Text.Json;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.Services;
using LANBERO.Domain.Services.Email;
using LANBERO.Domain.Web.Common.Payment;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Payment.Models;
using Microsoft.Extensions.Configuration;

namespace LANBERO.Persistence.Web.Services;

/// <summary>
/// Builds plain HTML emails and sends them over SMTP (Email:Host, Email:Port), or writes them as
/// .eml files into Email:PickupDirectory when that is set.
/// </summary>
public class EmailSender(IConfiguration configuration) : IEmailSender
{
    /// <summary>
    /// Empty when Email:BaseLink is unset.
    /// </summary>
    public string GetBaseLink => configuration["Email:BaseLink"] ?? string.Empty;

    /// <summary>
    /// Each line is HTML-encoded, and the lines are joined by breaks in one paragraph: ("a&lt;b",
    /// "c") gives &lt;p&gt;a&amp;lt;b&lt;br/&gt;c&lt;/p&gt;.
    /// </summary>
    public string GenerateSection(params string[] lines) =>
        $"<p>{string.Join("<br/>", lines.Select(WebUtility.HtmlEncode))}</p>";

    /// <summary>
    /// Without a link the text is shown in bold instead of as an anchor; both text and link are
    /// encoded.
    /// </summary>
    public string GenerateButton(string text, string? link) => string.IsNullOrEmpty(link)
        ? $"<p><strong>{WebUtility.HtmlEncode(text)}</strong></p>"
        : $"<p><a href=\"{WebUtility.HtmlEncode(link)}\">{WebUtility.HtmlEncode(text)}</a></p>";

    public EmailMessage GetEmailBody(EmailMessage message, string? recipientName, string title, string summary,
        bool includeGreeting, params string[] sections)
    {
        var greeting = includeGreeting ? $"<p>Hello {WebUtility.HtmlEncode(recipientName)},</p>" : string.Empty;
        // Title, summary and name are encoded here, but sections are inserted as they are, as
        // finished HTML such as GenerateSection and GenerateButton return.
        message.HtmlBody = $"<html><body><h1>{WebUtility.HtmlEncode(title)}</h1>{greeting}<p>{WebUtility.HtmlEncode(summary)}</p>{string.Concat(sections)}</body></html>";
        return message;
    }

    public async Task<bool> Send(EmailMessage message)
    {
        // A blank recipient returns false without sending; other send failures throw from
        // SmtpClient.
        if (string.IsNullOrWhiteSpace(message.Recipient)) return false;

        // HtmlBody wins over the plain text, and IsBodyHtml is set only when HtmlBody is present.
        using var mail = new MailMessage(new MailAddress(message.SenderEmail!, message.SenderName),
            new MailAddress(message.Recipient, message.RecipientName))
        {
            Subject = message.Subject,
            Body = message.HtmlBody ?? message.PlainTextEmail,
            IsBodyHtml = message.HtmlBody is not null
        };
        using var client = new SmtpClient();
        var pickupDirectory = configuration["Email:PickupDirectory"];
        if (!string.IsNullOrWhiteSpace(pickupDirectory))
        {
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            // Creates the folder when missing and uses its full path.
            client.PickupDirectoryLocation = Directory.CreateDirectory(pickupDirectory).FullName;
        }
        else
        {
            client.Host = configuration["Email:Host"] ?? "localhost";
            // Defaults to localhost port 25; a port that is not a number makes int.Parse throw.
            client.Port = int.Parse(configuration["Email:Port"] ?? "25");
        }

        await client.SendMailAsync(mail);
        return true;
    }
}

public class JwtConfigProvider(IConfiguration configuration) : IJwtConfigProvider
{
    public string GetSigningKey() => configuration["Jwt:Key"] ?? throw new InvalidOperationException("Jwt:Key is not set");
}

/// <summary>
/// Stores a gateway's settings as JSON on a PaymentConfig row, and makes the gateway back from it.
/// </summary>
public class PaymentGatewayMapper : IPaymentGatewayMapper, IPaymentGatewayFactory
{
    /// <summary>
    /// The mapper is its own factory.
    /// </summary>
    public IPaymentGatewayFactory Factory => this;

    /// <summary>
    /// Serialised by its declared type, PaymentGateway, so the settings include IsDefault along
    /// with the base payment fields.
    /// </summary>
    public PaymentConfig Map(PaymentGateway paymentGateway) =>
        PaymentConfig.Create(paymentGateway.Name, paymentGateway.PaymentType, JsonSerializer.Serialize(paymentGateway));

    public PaymentGateway Create(PaymentConfig config) => JsonSerializer.Deserialize<PaymentGateway>(config.Settings)!;
}

public class PaymentConfigMapper : IPaymentConfigMapper
{
    /// <summary>
    /// Serialised by the runtime type, so a subclass's own properties are kept in the JSON.
    /// </summary>
    public PaymentConfig Map(BasePayment payment) =>
        PaymentConfig.Create(payment.Name, payment.PaymentType, JsonSerializer.Serialize(payment, payment.GetType()));
}
