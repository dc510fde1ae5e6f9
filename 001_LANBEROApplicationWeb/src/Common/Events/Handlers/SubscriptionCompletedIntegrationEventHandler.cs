/*
 * Emails a user that their subscription has completed and they can log in. The user is loaded by
 * the event's UserId with UserAccount included, and the event's SubscriptionId and InvoiceId are
 * not read. The body reuses the message's recipient name, subject and plain text. Only the text
 * section is passed, with no button.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Common;
using LANBERO.Domain.Services;
using LANBERO.Domain.Services.Email;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class SubscriptionCompletedIntegrationEventHandler :
    IntegrationEventHandler<SubscriptionCompletedIntegrationEvent>
{
    private readonly IEmailSender? emailSender;
    private readonly IUnitOfWork unitOfWork;

    public SubscriptionCompletedIntegrationEventHandler(IEmailSender? emailSender, IUnitOfWork unitOfWork)
    {
        this.emailSender = emailSender;
        this.unitOfWork = unitOfWork;
    }

    public override async Task HandleAsync(SubscriptionCompletedIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
        var text =
            emailSender.GenerateSection(
                "Your account creation has completed successfully, you can login to start using the portal");
        var repo = unitOfWork.GetRepository<User>(false);
        // The message reads the user's fields without null checks, so a user with this Id must
        // exist.
        var user = await repo.FirstAsync(new GenericSpecification<User>(x => x.Id == @event.UserId)
            .AddIncludes($"{nameof(User.UserAccount)}"));
        var emailMessage = new EmailMessage
        {
            PlainTextEmail = "Your account creation has completed successfully, you can login to start using the portal",
            Recipient = user.EmailAddress.Address,
            RecipientName = $"{user.FirstName} {user.LastName}",
            SenderEmail = "info@portal-mailer.example",
            SenderName = "Portal Mailer",
            Subject = "Subscription Completed"
        };
        // GetEmailBody returns the message to send, so its result replaces emailMessage.
        emailMessage = emailSender.GetEmailBody(emailMessage, emailMessage.RecipientName, emailMessage.Subject,
            emailMessage.PlainTextEmail, true, text);

        // send email notification
        await emailSender.Send(emailMessage);
    }
}
