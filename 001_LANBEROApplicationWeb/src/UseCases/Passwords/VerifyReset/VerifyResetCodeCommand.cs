/*
 * Checks, without using it up, whether a reset code is still valid, for two flows: the OTP flow
 * matches the code together with the user's email, while the other accepts only codes that begin
 * with "PXW". Each handler throws for an empty code, an unknown code, a code past ExpiresOn or a
 * token already marked expired, and otherwise returns true. Neither handler changes or saves
 * anything. Only the second command has a validator.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.Guards;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Specifications;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Application.Web.UseCases.Passwords.VerifyReset;

public class VerifyOTPCodeCommand : IRequest<bool>
{
    public required string ResetCode { get; set; }
    public required string Email { get; set; }

    public class VerifyOTPCodeRequestHandler : BaseRequestHandler<VerifyOTPCodeCommand, bool, UserResetToken>
    {
        public VerifyOTPCodeRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(VerifyOTPCodeCommand request, CancellationToken cancellationToken)
        {
            Guard.Against.NullOrEmpty(request.ResetCode);

            var spec = new GenericSpecification<UserResetToken>(x => x.User.EmailAddress.Address == request.Email && x.ResetCode == request.ResetCode);

            var resetToken = await repository.SingleAsync(spec);

            Guard.Against.Null(resetToken, message: "Invalid reset code");

            // Compared against ExpiresOn directly, with no grace period added.
            Guard.Against.LessThan(resetToken.ExpiresOn, DateTimeOffset.UtcNow, message: "Reset code has timed out");

            // A token already marked expired, as the change handlers do through SetExpired after
            // use, is rejected even while ExpiresOn is still in the future.
            if (resetToken.Expired)
                throw new ValidationException("Token is not valid");

            return true;
        }

    }

}
public class VerifyResetCodeCommand : IRequest<bool>
{
    public required string ResetCode { get; set; }

    public class VerifyResetCodeRequestHandler : BaseRequestHandler<VerifyResetCodeCommand, bool, UserResetToken>
    {
        public VerifyResetCodeRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(VerifyResetCodeCommand request, CancellationToken cancellationToken)
        {
            Guard.Against.NullOrEmpty(request.ResetCode);

            // The prefix test limits this path to codes in the "PXW" format; a token whose code
            // lacks that prefix is not found here even if the value matches.
            var spec = new GenericSpecification<UserResetToken>(x => x.ResetCode.StartsWith("PXW") && x.ResetCode == request.ResetCode);

            var resetToken = await repository.SingleAsync(spec);

            Guard.Against.Null(resetToken, message: "Invalid reset code");

            Guard.Against.LessThan(resetToken.ExpiresOn, DateTimeOffset.UtcNow, message: "Reset code has timed out");

            if (resetToken.Expired)
                throw new ValidationException("Token is not valid");

            return true;
        }

    }

}

public class VerifyResetCodeValidation : AbstractValidator<VerifyResetCodeCommand>
{
    public VerifyResetCodeValidation()
    {
        RuleFor(x => x.ResetCode).NotEmpty();
    }
}
