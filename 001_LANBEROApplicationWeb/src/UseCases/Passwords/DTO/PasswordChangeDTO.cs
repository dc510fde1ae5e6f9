/*
 * Holds the password-change inputs: a reset-code form, an OTP form that adds the account email,
 * and a signed-in form pairing the old password with a new one and its confirmation.
 */
namespace LANBERO.Application.Web.UseCases.Passwords.DTO;

public class PasswordChangeDTO
{
    public required string Password { get; set; }
    public required string PasswordConfirm { get; set; }
    public required string ResetCode { get; set; }

}
public class PasswordOtpChangeDTO : PasswordChangeDTO
{
    public required string Email { get; set; }

}
public class UpdatePasswordDTO 
{
    public required string OldPassword { get; set; }
    public required string NewPassword { get; set; }
    public required string ConfirmPassword { get; set; }
}
