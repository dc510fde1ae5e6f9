/*
 * Emails a newly created user an account activation link. The text names the organisation only
 * when OrganisationName is not blank. The button links to the sender's base link plus
 * /activate-account/ and the activation code. GetEmailBody wraps both into the message that is
 * sent.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Services;
using LANBERO.Domain.Services.Email;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class UserCreatedIntegrationEventHandler : IntegrationEventHandler<UserCreatedIntegrationEvent>
{
    private readonly IEmailSender emailSender;

    public UserCreatedIntegrationEventHandler(IEmailSender emailSender)
    {
        this.emailSender = emailSender;
    }

    public override async Task HandleAsync(UserCreatedIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
        // Example: with OrganisationName "Acme", the first line reads "A new account has been
        // created for you  by Acme,". With a blank name it reads "A new account has been created
        // for you ,".
        var text = emailSender.GenerateSection($"A new account has been created for you {
            (string.IsNullOrWhiteSpace(@event.OrganisationName) ? string.Empty : $" by {@event.OrganisationName}")},",
            "please click on the button below to complete the setup of your profile.");
        var button = emailSender.GenerateButton("Activate Account",
            emailSender.GetBaseLink + "/activate-account/" + @event.ActivationCode);
        var emailMessage = new EmailMessage
        {
            PlainTextEmail = "Account activation required",
            Recipient = @event.Email,
            RecipientName = @event.FullName,
            SenderEmail = "info@portal-mailer.example",
            SenderName = "Portal Mailer",
            Subject = "Welcome, Your account activation link."
        };
        emailMessage = emailSender.GetEmailBody(emailMessage, @event.FullName, "Activate Account",
            "A new account has been created", true, text, button);

        // send email notification
        await emailSender.Send(emailMessage);
    }
}
