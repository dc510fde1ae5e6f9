/*
 * Selects users by an optional criteria expression and query filter; both constructors add the
 * same includes, so each result carries its UserAccount and Organisation.
 */
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Specification;

public class UserSpecification : BaseSpecification<User>
{
    public UserSpecification(Expression<Func<User, bool>> criteria, string? queryFilter = null)
        : base(criteria, queryFilter) { 
        Include();
    }

    public UserSpecification(string? queryFilter = null)
        : base(queryFilter) {
        Include();
    }

    private void Include() {
        AddInclude("UserAccount");
        AddInclude(x => x.Organisation);
    }
}
