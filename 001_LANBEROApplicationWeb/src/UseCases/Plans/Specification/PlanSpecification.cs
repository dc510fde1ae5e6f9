/*
 * Builds query specifications for plans, filtered by an arbitrary predicate, by id, or by exact
 * name with null names excluded. One constructor also applies paging through ApplyPaging(page,
 * quantity), and every constructor calls Include, whose body adds nothing.
 */
using System;
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Plans.Specification;

public class PlanSpecification : BaseSpecification<Plan>
{
    public PlanSpecification() : base()
    {
        Include();
    }

    public PlanSpecification(Expression<Func<Plan, bool>> predicate, int page, int quantity) : base(predicate)
    {
        Include();

        ApplyPaging(page, quantity);
    }

    public PlanSpecification(Expression<Func<Plan, bool>> predicate) : base(predicate)
    {
        Include();
    }

    public PlanSpecification(Guid id) : base(x => x.Id == id)
    {
        Include();
    }

    public PlanSpecification(string planName) : base(x => x.Name != null && x.Name.Equals(planName))
    {
        Include();
    }

    private void Include()
    {
    }
}
