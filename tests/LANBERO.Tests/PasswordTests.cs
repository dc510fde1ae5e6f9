/*
 * Covers the password flows for a user signed up with password Secret1!. It requests a reset as a
 * link code or an OTP, verifies those codes and changes the password with them once. It also sets
 * a password from the account's activation or OTP code and updates it with the current password.
 * LatestCode reads the newest reset token from the database, so a test must call it right after
 * the ResetPasswordCommand whose code it wants. CanSignIn turns a token request into a bool, so
 * old and new passwords can be checked side by side.
 */
using LANBERO.Application.Web.UseCases.Passwords.Change;
using LANBERO.Application.Web.UseCases.Passwords.Reset;
using LANBERO.Application.Web.UseCases.Passwords.Update;
using LANBERO.Application.Web.UseCases.Passwords.VerifyReset;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Application.Web.UseCases.Users.Create;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.Domain.Entities;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Users;
using LANBERO.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Tests;

public class PasswordTests
{
    /// <summary>
    /// Newest by CreatedOn, so after two resets this is the second code; First throws if no token
    /// has been stored yet.
    /// </summary>
    private static string LatestCode(TestApp app) =>
        app.Db(c => c.Set<UserResetToken>().OrderByDescending(t => t.CreatedOn).First().ResetCode);

    /// <summary>
    /// ContinueWith looks at the finished task instead of awaiting it, so a refused sign-in yields
    /// false rather than throwing. Any exception counts as a refusal, not only a wrong password.
    /// </summary>
    private static Task<bool> CanSignIn(TestApp app, string password) =>
        app.Send(new UserRegistrationTokenQuery { UserCredential = new UserCredentialDTO { UserName = "ann@example.com", Password = password } })
            .ContinueWith(t => t.IsCompletedSuccessfully);

    [Fact]
    public async Task ResetPassword_StoresACodeAndMailsALinkOrAnOtp()
    {
        using var app = new TestApp();
        await app.SignUp();

        Assert.True(await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com" }));
        var link = LatestCode(app);
        // A link code is PXW followed by nine uppercase letters or digits, and the mail links to
        // /reset-password/ with it.
        Assert.Matches("^PXW[A-Z0-9]{9}$", link);
        Assert.Contains("/reset-password/" + link, Assert.Single(app.Emails(), e => e.Subject == "Password Reset").Body);
        // The outbox row for the reset event is already Completed and Dispatched by the time Send
        // returns.
        var row = app.Db(c => c.Set<IntegrationOutBox>().Single(o => o.Type.EndsWith("ResetCodeGeneratedIntegrationEvent")));
        Assert.True(row.Completed);
        Assert.Equal(EventStatus.Dispatched, row.EventStatus);

        Assert.True(await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com", IsOtp = true }));
        var otp = LatestCode(app);
        // An OTP code is four digits, and its mail shows it in bold with no reset link.
        Assert.Matches("^[0-9]{4}$", otp);
        var otpEmail = app.Emails().Last(e => e.Subject == "Password Reset" && e.Body.Contains($"<strong>{otp}</strong>"));
        Assert.DoesNotContain("/reset-password/", otpEmail.Body);

        // An unknown address still answers true but stores no token, so the count stays at the two
        // tokens made above.
        Assert.True(await app.Send(new ResetPasswordCommand { EmailAddress = "nobody@example.com" }));
        Assert.Equal(2, app.Db(c => c.Set<UserResetToken>().Count()));
    }

    [Fact]
    public async Task VerifyCodes_AcceptALiveCodeAndRefuseAWrongOrExpiredOne()
    {
        using var app = new TestApp();
        await app.SignUp();
        await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com" });
        var link = LatestCode(app);
        await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com", IsOtp = true });
        var otp = LatestCode(app);

        Assert.True(await app.Send(new VerifyResetCodeCommand { ResetCode = link }));
        Assert.True(await app.Send(new VerifyOTPCodeCommand { ResetCode = otp, Email = "ann@example.com" }));

        // An unknown link code is refused with ArgumentNullException. Each code works only with
        // its own command: the OTP fails as a link code, and it fails with another user's address.
        var wrong = await Assert.ThrowsAsync<ArgumentNullException>(() => app.Send(new VerifyResetCodeCommand { ResetCode = "PXWWRONG" }));
        Assert.StartsWith("Invalid reset code", wrong.Message);
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Send(new VerifyResetCodeCommand { ResetCode = otp }));
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Send(new VerifyOTPCodeCommand { ResetCode = otp, Email = "bob@example.com" }));

        // ExecuteUpdate backdates every token by a minute in the database. Expiry then gives
        // ArgumentOutOfRangeException, a different type from the unknown-code error.
        app.Db(c => c.Set<UserResetToken>().ExecuteUpdate(t => t.SetProperty(x => x.ExpiresOn, DateTimeOffset.UtcNow.AddMinutes(-1))));
        var expired = await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => app.Send(new VerifyResetCodeCommand { ResetCode = link }));
        Assert.StartsWith("Reset code has timed out", expired.Message);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => app.Send(new VerifyOTPCodeCommand { ResetCode = otp, Email = "ann@example.com" }));
    }

    [Fact]
    public async Task ChangePassword_WithTheResetCodeOnce()
    {
        using var app = new TestApp();
        await app.SignUp();
        await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com" });
        var link = LatestCode(app);

        // The new password works and the old one stops working. The same link code then fails, so
        // a code changes the password once.
        Assert.True(await app.Send(new ChangePasswordCommand { Password = "Changed1!", PasswordConfirm = "Changed1!", ResetCode = link }));
        Assert.True(await CanSignIn(app, "Changed1!"));
        Assert.False(await CanSignIn(app, "Secret1!"));
        await Assert.ThrowsAsync<ArgumentNullException>(() =>
            app.Send(new ChangePasswordCommand { Password = "Again1!", PasswordConfirm = "Again1!", ResetCode = link }));

        await app.Send(new ResetPasswordCommand { EmailAddress = "ann@example.com", IsOtp = true });
        var otp = LatestCode(app);
        Assert.True(await app.Send(new ChangePasswordWitOtpCommand { Password = "ByOtp1!", PasswordConfirm = "ByOtp1!", ResetCode = otp, Email = "ann@example.com" }));
        Assert.True(await CanSignIn(app, "ByOtp1!"));
        // Both used tokens, the link and the OTP, end up marked Expired.
        Assert.True(app.Db(c => c.Set<UserResetToken>().All(t => t.Expired)));
    }

    [Fact]
    public async Task SetPassword_WorksOnlyAfterActivation()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();
        // The codes come from the account created at sign-up. This copy is read before the patch
        // below, and its codes are still accepted after it.
        var account = app.Db(c => c.Set<User>().Include(u => u.UserAccount).Single()).UserAccount!;

        // SetPassword refuses the activation code until the account's email is verified.
        var early = await Assert.ThrowsAsync<ArgumentNullException>(() =>
            app.Send(new SetPasswordCommand { Password = "Set1!", PasswordConfirm = "Set1!", ResetCode = account.ActivationCode }));
        Assert.StartsWith("Account not yet activated", early.Message);

        // Setting EmailVerified through PatchUserCommand is what lets the activation code through
        // below.
        await app.Send(new PatchUserCommand { OrgId = orgId, UserDto = new UserDTO { Id = userId, FirstName = "Ann", LastName = "Lee", EmailVerified = true } });
        Assert.True(await app.Send(new SetPasswordCommand { Password = "Set1!", PasswordConfirm = "Set1!", ResetCode = account.ActivationCode }));
        Assert.True(await CanSignIn(app, "Set1!"));
        // The account's OTP code also works when IsOTP is set, even after the activation code has
        // been used.
        Assert.True(await app.Send(new SetPasswordCommand { Password = "Otp1!", PasswordConfirm = "Otp1!", ResetCode = account.OTPCode!, IsOTP = true }));
        Assert.True(await CanSignIn(app, "Otp1!"));
        // An unknown code answers false instead of throwing, unlike the reset-code commands.
        Assert.False(await app.Send(new SetPasswordCommand { Password = "No1!", PasswordConfirm = "No1!", ResetCode = "REGNOTACODE" }));
    }

    [Fact]
    public async Task UpdatePassword_NeedsTheCurrentPassword()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();

        Assert.True(await app.Send(new UpdatePasswordCommand { OrgId = orgId, UserId = userId, OldPassword = "Secret1!", Password = "Updated1!", PasswordConfirm = "Updated1!" }));
        Assert.True(await CanSignIn(app, "Updated1!"));

        // Secret1! is no longer current after the first update, so this is a validation error and
        // the password stays Updated1!.
        await Assert.ThrowsAsync<ValidationException>(() =>
            app.Send(new UpdatePasswordCommand { OrgId = orgId, UserId = userId, OldPassword = "Secret1!", Password = "Other1!", PasswordConfirm = "Other1!" }));
        Assert.True(await CanSignIn(app, "Updated1!"));
    }
}
