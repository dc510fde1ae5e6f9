/*
 * Builds email HTML from sections and buttons, wraps it into a message body, and sends it,
 * reporting success as a bool.
 */
using LANBERO.Domain.Services.Email;

namespace LANBERO.Domain.Services;

public interface IEmailSender
{
    string GetBaseLink { get; }

    string GenerateSection(params string[] lines);

    string GenerateButton(string text, string? link);

    EmailMessage GetEmailBody(EmailMessage message, string? recipientName, string title, string summary,
        bool includeGreeting, params string[] sections);

    Task<bool> Send(EmailMessage message);
}
