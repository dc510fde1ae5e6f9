/*
 * Validates requests derived from OrganisationRequest by requiring OrgId to be neither null nor
 * empty. Validators derived from this class inherit the rule.
 */
using FluentValidation;
using LANBERO.Application.Web.UseCases;

namespace LANBERO.Application.Web.Common.Validators
{
    public class OrganisationRequestValidator<T> : AbstractValidator<T> where T : OrganisationRequest
    {
        /// <summary>
        /// Organization request validator
        /// </summary>
        public OrganisationRequestValidator()
        {
            RuleFor(x => x.OrgId).NotNull().NotEmpty();
        }
    }
}
