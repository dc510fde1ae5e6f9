/*
 * Builds UserOrganisation queries with no filter, with a match on the parent organisation's id, or
 * with a caller-supplied predicate. Every constructor adds the same includes, so
 * ParentOrganisation and Admins load with each result.
 */
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Clients.Specification;

public class GetClientsSpecification : BaseSpecification<UserOrganisation>
{
    public GetClientsSpecification()
    {
        Include();
    }
    public GetClientsSpecification(Guid parentOrganisation) : base(x => x.ParentOrganisation != null && x.ParentOrganisation.Id == parentOrganisation)
    {
        Include();
    }
    public GetClientsSpecification(Expression<Func<UserOrganisation, bool>> predicate) : base(predicate)
    {
        Include();
    }

    private void Include()
    {
        AddInclude("ParentOrganisation");
        AddInclude("Admins");
    }
}
