/*
 * Changes the password of a signed-in user who supplies the current password. The handler loads
 * the user by id within the request's organisation and checks the old password against the stored
 * BCrypt hash. It then stores a hash of the new password, unlocks the account and raises a
 * password-changed event. The validator requires every field and requires the new password to
 * equal its confirmation; the handler itself does not check that match again.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using Utilities;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.Guards;
using LANBERO.Domain.Web.Events;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.UseCases.Users.Specification;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Application.Web.UseCases.Passwords.Update;

public class UpdatePasswordCommand : OrganisationRequest, IRequest<bool>
{
    public Guid UserId { get; set; }
    public required string Password { get; set; }
    public required string PasswordConfirm { get; set; }
    public required string OldPassword { get; set; }

    public class UpdatePasswordRequestHandler : BaseRequestHandler<UpdatePasswordCommand, bool, User>
    {
        public UpdatePasswordRequestHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override async Task<bool> HandleRequest(UpdatePasswordCommand request, CancellationToken cancellationToken)
        {
            // The organisation id narrows the lookup, so a user id belonging to another
            // organisation is not found.
            var user = await repository.SingleAsync(new UserWithUserAccountSpecification(request.UserId, request.OrgId.Value));

            Guard.Against.Null(user);

            // A null old password is compared as an empty string; any mismatch ends the request
            // before anything on the user changes.
            if (!PasswordUtility.BCryptVerifyPassword(request.OldPassword ?? "", user?.UserAccount?.Password))
                throw new ValidationException("Please provide current password and new password");

            user?.UpdatePassword(PasswordUtility.BCryptHashPassword(request.Password));
            user?.UnLockAccount();
            user?.AddDomainEvent(new PasswordChangedEvent(user));

            return (await unitOfWork.For(Result.GetResult, true)).Value;
        }
    }

}

public class UpdatePasswordValidation : AbstractValidator<UpdatePasswordCommand>
{
    public UpdatePasswordValidation()
    {
        RuleFor(x => x.UserId).NotEmpty();
        RuleFor(x => x.OldPassword).NotEmpty();
        RuleFor(x => x.PasswordConfirm).NotEmpty();
        RuleFor(x => x.Password).NotEmpty().Equal(x => x.PasswordConfirm);
    }
}
