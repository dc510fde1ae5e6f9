/*
 * Completes a password reset from a previously issued reset code, in two variants: one finds the
 * token by code alone, the other by code plus the owning user's email. Both handlers follow the
 * same order. They confirm the two passwords match, load the reset token with its user and
 * account, and reject a missing or timed-out token. They then mark the token expired, store a
 * BCrypt hash of the new password, unlock the account, raise a password-changed event and return
 * through the unit of work. Only the code-only command has a validator.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using Utilities;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Web.UseCases.Passwords.Specifications;
using LANBERO.Domain.Guards;
using LANBERO.Domain.Web.Events;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;

namespace LANBERO.Application.Web.UseCases.Passwords.Change;

public class ChangePasswordCommand : IRequest<bool>
{
    public required string Password { get; set; }
    public required string PasswordConfirm { get; set; }
    public required string ResetCode { get; set; }

    public class ChangePasswordRequestHandler : BaseRequestHandler<ChangePasswordCommand, bool, UserResetToken>
    {
        public ChangePasswordRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(ChangePasswordCommand request, CancellationToken cancellationToken)
        {
            // Checked again inside the handler, so the pair must match even if validation is
            // skipped; a mismatch stops before any lookup.
            Guard.Against.Must(request.Password, x => x == request.PasswordConfirm, "Invalid password");

            var resetToken = await repository.SingleAsync(new ResetTokenWithUserSpecification(request.ResetCode));
             
            Guard.Against.Null(resetToken, message: "Invalid reset code");

            // The expiry is pushed 30 seconds later before it is compared with the current UTC
            // time, so a code sent just after ExpiresOn is still accepted; e.g. with ExpiresOn at
            // 10:00:00, a request at 10:00:20 passes.
            Guard.Against.LessThan(resetToken.ExpiresOn.AddSeconds(30), DateTimeOffset.UtcNow, message: "Reset code has timed out");

            // Marking the token expired before the password changes means
            // ResetTokenWithUserSpecification, which skips expired tokens, will not find this code
            // again.
            resetToken.SetExpired();
            resetToken.User.UpdatePassword(PasswordUtility.BCryptHashPassword(request.Password));
            resetToken.User.UnLockAccount();
            resetToken.AddDomainEvent(new PasswordChangedEvent(resetToken.User));
            

            return (await unitOfWork.For(Result.GetResult, true)).Value;
        }

    }

}

public class ChangePasswordValidation : AbstractValidator<ChangePasswordCommand>
{
    public ChangePasswordValidation()
    {
        RuleFor(x => x.Password).NotEmpty().Equal(x => x.PasswordConfirm);
        RuleFor(x=>x.ResetCode).NotEmpty();
    }
}
public class ChangePasswordWitOtpCommand : IRequest<bool>
{
    public required string Password { get; set; }
    public required string PasswordConfirm { get; set; }
    public required string ResetCode { get; set; }
    public required string Email { get; set; }

    public class ChangePasswordWithOtpRequestHandler : BaseRequestHandler<ChangePasswordWitOtpCommand, bool, UserResetToken>
    {
        public ChangePasswordWithOtpRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(ChangePasswordWitOtpCommand request, CancellationToken cancellationToken)
        {
            Guard.Against.Must(request.Password, x => x == request.PasswordConfirm, "Invalid password");

            // Matches both the code and the user's email address, so a code only works together
            // with the account it was issued for.
            var spec = new GenericSpecification<UserResetToken>(x=>x.ResetCode == request.ResetCode && x.User.EmailAddress.Address == request.Email);

            // Loads the user and its account so that the User navigation used below is populated.
            spec.AddIncludes("User.UserAccount");

            var resetToken = await repository.SingleAsync(spec);

            Guard.Against.Null(resetToken, message: "Invalid reset code");

            Guard.Against.LessThan(resetToken.ExpiresOn.AddSeconds(30), DateTimeOffset.UtcNow, message: "Reset code has timed out");

            resetToken.SetExpired();
            resetToken.User.UpdatePassword(PasswordUtility.BCryptHashPassword(request.Password));
            resetToken.User.UnLockAccount();
            resetToken.AddDomainEvent(new PasswordChangedEvent(resetToken.User));


            return (await unitOfWork.For(Result.GetResult, true)).Value;
        }

    }

}
