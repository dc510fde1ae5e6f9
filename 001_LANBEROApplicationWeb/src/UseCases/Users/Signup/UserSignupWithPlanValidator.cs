/*
 * Applies the same rules to UserSignUpWithPlanCommand: each of the four required strings must be
 * non-empty and at most 100 characters, and no email format is checked here.
 */
using FluentValidation;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignupWithPlanValidator : AbstractValidator<UserSignUpWithPlanCommand>
{
    public UserSignupWithPlanValidator()
    {
        RuleFor(v => v.FirstName)
            .NotEmpty().MaximumLength(100);

        RuleFor(v => v.LastName)
            .NotEmpty().MaximumLength(100);

        RuleFor(v => v.Email)
            .NotEmpty().MaximumLength(100);

        RuleFor(v => v.Password)
            .NotEmpty().MaximumLength(100);
    }
}
