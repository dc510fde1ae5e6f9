/*
 * FluentValidation base for every paginated request type. It rejects a PageNumber or PageSize
 * below 1, and subclasses inherit these rules through this constructor.
 */
using FluentValidation;

namespace LANBERO.Application.Web.UseCases;

public abstract class PaginatedRequestValidation<T> : AbstractValidator<T> where T : PaginatedRequest
{
    public PaginatedRequestValidation( ) { 
       RuleFor(x => x.PageNumber).GreaterThanOrEqualTo(1).WithMessage("PageNumber at least greater than or equal to 1.");
       RuleFor(x => x.PageSize).GreaterThanOrEqualTo(1).WithMessage("PageSize at least greater than or equal to 1.");
    }
}
