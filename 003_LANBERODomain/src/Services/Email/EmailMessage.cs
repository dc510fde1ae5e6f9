/*
 * A mail to send: recipient, sender, subject, and plain-text and HTML bodies, all optional.
 */
namespace LANBERO.Domain.Services.Email;

public class EmailMessage
{
    public string? PlainTextEmail { get; set; }
    public string? HtmlBody { get; set; }
    public string? Recipient { get; set; }
    public string? RecipientName { get; set; }
    public string? SenderEmail { get; set; }
    public string? SenderName { get; set; }
    public string? Subject { get; set; }
}
