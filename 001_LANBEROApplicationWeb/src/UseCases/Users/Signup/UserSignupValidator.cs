/*
 * Rejects a UserSignup whose first name, last name, email or password is empty or longer than 100
 * characters; OrganisationName and PlanId are not checked.
 */
using FluentValidation;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignupValidator : AbstractValidator<UserSignup>
{
    public UserSignupValidator()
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
