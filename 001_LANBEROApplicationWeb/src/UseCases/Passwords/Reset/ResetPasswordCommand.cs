/*
 * Starts a password reset for an email address. It looks up the user, then generates either a
 * short OTP or a longer reset code. It creates a reset token on the user and raises an event that
 * carries the code. Finally it adds the token through a separate token repository and finishes
 * through the unit of work.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.GenericDomain.Entities;
using Utilities;
using LANBERO.Domain.Web.Events;
using LANBERO.Domain.ValueObjects;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Users.Specification;

namespace LANBERO.Application.Web.UseCases.Passwords.Reset;

public class ResetPasswordCommand : IRequest<bool>
{
    public required string EmailAddress { get; set; }
	public bool IsOtp { get; set; }

	public class ResetPasswordHandler : BaseRequestHandler<ResetPasswordCommand, bool, User>
    {
        private readonly IRepository<UserResetToken> userTokenRepository;

        public ResetPasswordHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
            userTokenRepository = unitOfWork.GetRepository<UserResetToken>(false);
        }

        protected override async Task<bool> HandleRequest(ResetPasswordCommand request, CancellationToken cancellationToken)
        {
            var user = await repository.SingleAsync(new UserWithUserAccountSpecification(x => x.EmailAddress.Address == request.EmailAddress));

            // An unknown address returns the same true result as a real reset, so the reply does
            // not reveal which addresses have accounts.
            if (user is null)
                return true;

			string code;

            if (request.IsOtp)
                code = OtpUtility.GetOTPCode(4);
            else
				code = CodeGeneratorUtility.GetCode("Pxw", 9, true, 5);

            var token = user.CreateResetCode(code);
			// The event receives the plain code, which is never returned to the caller.
			user.AddDomainEvent(new ResetCodeGeneratedEvent(user, code));

			await userTokenRepository.Add(token);

            return (await unitOfWork.For(Result.GetResult, true)).Value;
        }
    }

}
public class ResetPasswordValidation : AbstractValidator<ResetPasswordCommand>
{
    public ResetPasswordValidation()
    {
        RuleFor(x => x.EmailAddress).NotEmpty();
    }
}
