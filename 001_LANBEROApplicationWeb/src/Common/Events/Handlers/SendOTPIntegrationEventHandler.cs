/*
 * Emails a user their OTP code for a SendOTPIntegrationEvent. It loads the first User whose Id
 * matches the event and includes UserAccount so that the OTP code is available. It shows that code
 * as the button text, with an empty link. The message's own recipient name, subject and plain text
 * are reused as the body's arguments.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Common;
using LANBERO.Domain.Services;
using LANBERO.Domain.Services.Email;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class SendOTPIntegrationEventHandler : IntegrationEventHandler<SendOTPIntegrationEvent>
{
    private readonly IEmailSender? emailSender;
    private readonly IUnitOfWork unitOfWork;

    public SendOTPIntegrationEventHandler(IEmailSender? emailSender, IUnitOfWork unitOfWork)
    {
        this.emailSender = emailSender;
        this.unitOfWork = unitOfWork;
    }

    public override async Task HandleAsync(SendOTPIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
        var text = emailSender.GenerateSection("Your account OTP please use to complete your subscription.");
        var repo = unitOfWork.GetRepository<User>(false);
        // When user is null, the recipient and the OTP button fall back to empty strings, and the
        // recipient name becomes a single space.
        var user = await repo.FirstAsync(new GenericSpecification<User>(x => x.Id == @event.UserId)
            .AddIncludes($"{nameof(User.UserAccount)}"));
        var button = emailSender.GenerateButton(user?.UserAccount?.OTPCode ?? "", string.Empty);
        var emailMessage = new EmailMessage
        {
            PlainTextEmail = "Account OTP",
            Recipient = user?.EmailAddress.Address ?? "",
            RecipientName = $"{user?.FirstName} {user?.LastName}",
            SenderEmail = "info@portal-mailer.example",
            SenderName = "Portal Mailer",
            Subject = "Account OTP"
        };
        emailMessage = emailSender.GetEmailBody(emailMessage, emailMessage.RecipientName, emailMessage.Subject,
            emailMessage.PlainTextEmail, true, text, button);

        // send email notification
        await emailSender.Send(emailMessage);
    }
}
