/*
 * Emails a password reset message for a reset-code integration event and marks the matching outbox
 * record dispatched once sending succeeds. It first loads the IntegrationOutBox row keyed by the
 * event's Id and stops with a console message if there is none. A reset code starting with "PXW"
 * gets a button linking to /reset-password/ plus the code. Any other code becomes the button's
 * text, with no link.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Services;
using LANBERO.Domain.Services.Email;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public class ResetCodeGeneratedIntegratedEventHandler :
    IntegrationEventHandler<ResetCodeGeneratedIntegrationEvent>
{
    private readonly IEmailSender? emailSender;
    private readonly IUnitOfWork unitOfWork;

    public ResetCodeGeneratedIntegratedEventHandler(IEmailSender? emailSender, IUnitOfWork unitOfWork)
    {
        this.emailSender = emailSender;
        this.unitOfWork = unitOfWork;
    }

    public override async Task HandleAsync(ResetCodeGeneratedIntegrationEvent @event,
        CancellationToken cancellationToken)
    {
        Console.WriteLine("Sending Reset code for " + @event.EmailAddress);
        var repo = unitOfWork.GetRepository<IntegrationOutBox>(false);
        var outBox = await repo.SingleAsync(@event.Id);
        if (outBox is null)
        {
            Console.WriteLine("Cannot find integration event");
            return;
        }

        // The text and the button test the same prefix, so they always agree. For example,
        // "PXW123" gives the link wording and a link button, while "482913" gives the OTP wording
        // and a button reading 482913.
        var text = @event.ResetCode.StartsWith("PXW")
            ? emailSender.GenerateSection("A password reset request was made, click on the button below to change your password.",
                "If you did not request a password reset, please contact support immediately.")
            : emailSender.GenerateSection("A password reset request was made, use the OTP code to change your password.", 
                "If you did not request a password reset, please contact support immediately.");
        var button = @event.ResetCode.StartsWith("PXW")
            ? emailSender.GenerateButton("Reset Password",
                emailSender.GetBaseLink + "/reset-password/" + @event.ResetCode)
            : emailSender.GenerateButton(@event.ResetCode ?? "", null);

        var emailMessage = new EmailMessage
        {
            PlainTextEmail = "Password reset request",
            Recipient = @event.EmailAddress,
            RecipientName = @event.FullName ?? "",
            SenderEmail = "info@portal-mailer.example",
            SenderName = "Portal Mailer",
            Subject = "Password Reset"
        };
        emailMessage = emailSender.GetEmailBody(emailMessage, @event.FullName, "Password reset token request",
            "Password reset request", true, text, button);

        // send email notification
        if (await emailSender.Send(emailMessage))
        {
            outBox.Completed = true;
            outBox.EventStatus = EventStatus.Dispatched;
            repo.Update(outBox);
            await unitOfWork.SaveChangesAsync();
        }
    }
}
