/*
 * Sets a new password for the user whose account holds the given reset code. Depending on IsOTP,
 * the code is matched against either the OTP code or the activation code. The handler returns
 * false when no account matches and enforces a window after activation. It then hashes the
 * password, unlocks the account, raises PasswordChangedEvent and saves.
 */
using System.Linq.Expressions;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Utilities;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Users.Specification;
using LANBERO.Domain.Guards;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Events;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common.Extensions;


namespace LANBERO.Application.Web.UseCases.Passwords.Change;

public class SetPasswordCommand : IRequest<bool>
{
    public required string Password { get; set; }
    public required string PasswordConfirm { get; set; }
    public required string ResetCode { get; set; }
    public bool IsOTP { get; set; }
    public class SetPasswordRequestHandler : BaseRequestHandler<SetPasswordCommand, bool, User>
    {
        public SetPasswordRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(SetPasswordCommand request, CancellationToken cancellationToken)
        {
			// Every lookup requires a UserAccount; the code check is then merged in on either the
			// OTP code or the activation code.
			Expression<Func<User, bool>> predicate = (x => x.UserAccount != null);
			if (request.IsOTP)
            {
                predicate = ExpressionExtension.Merge(predicate, x => x.UserAccount!.OTPCode == request.ResetCode);
            }
			else
			{
				predicate = ExpressionExtension.Merge(predicate, x => x.UserAccount!.ActivationCode == request.ResetCode);
			}
			var user = await repository.SingleAsync(new UserWithUserAccountSpecification(predicate));

            if (user == null || user.UserAccount == null)
            {
                 return false;
            }

            Guard.Against.Null(user.UserAccount.AccountActivatedOn, "value", "Account not yet activated");
            // 1200 seconds is 20 minutes: an account activated at 10:00 can set its password until
            // 10:20, after which the guard's message sends the user to the forgot-password
            // feature.
            Guard.Against.LessThan(user.UserAccount.AccountActivatedOn.Value.AddSeconds(1200), DateTimeOffset.UtcNow, "Date Time", "Password set period has elapsed, please use the forgot password feature.");


            user.UpdatePassword(PasswordUtility.BCryptHashPassword(request.Password));
            user.UnLockAccount();



            user.AddDomainEvent(new PasswordChangedEvent(user));

            return (await ResultExtensions.For<bool>(Result<bool>.GetResult, unitOfWork, true)).Value;
        }
    }
}

public class SetPasswordValidation : AbstractValidator<SetPasswordCommand>
{
    public SetPasswordValidation()
    {

        // Only presence and equality with PasswordConfirm are checked here; BCrypt hashing happens
        // in the handler.
        RuleFor(x => x.Password).NotEmpty().Equal(x => x.PasswordConfirm);
        RuleFor(x => x.ResetCode).NotEmpty();

    }
}
