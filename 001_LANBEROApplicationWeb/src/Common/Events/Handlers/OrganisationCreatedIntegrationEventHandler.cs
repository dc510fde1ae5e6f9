/*
 * Emails an account activation message when an organisation is created. It builds a text section
 * and an "Activate Account" button whose link is the sender's base link plus /activate-account/
 * and the event's activation code. GetEmailBody then wraps both into the message, which is sent.
 * The result of Send is not checked.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Services;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class OrganisationCreatedIntegrationEventHandler :
    IntegrationEventHandler<OrganisationCreatedIntegrationEvent>
{
    private readonly IEmailSender? emailSender;

    public OrganisationCreatedIntegrationEventHandler(IEmailSender? emailSender)
    {
        this.emailSender = emailSender;
    }

    public override async Task HandleAsync(OrganisationCreatedIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
        var text = emailSender.GenerateSection("A new account has been created,",
            "please click on the button below to complete the setup of your profile.");
        var button = emailSender.GenerateButton("Activate Account",
            emailSender.GetBaseLink + "/activate-account/" + @event.ActivationCode);
        var emailMessage = new Domain.Services.Email.EmailMessage
        {
            PlainTextEmail = "Account activation required",
            Recipient = @event.EmailAddress,
            RecipientName = @event.FullName,
            SenderEmail = "info@portal-mailer.example",
            SenderName = "Portal Mailer",
            Subject = "Account Created"
        };
        // GetEmailBody returns the message to send, so its result replaces emailMessage.
        emailMessage = emailSender.GetEmailBody(emailMessage, @event.FullName, "Activate Account",
            "A new account has been created", true, text, button);

        // send email notification
        await emailSender.Send(emailMessage);
    }
}
