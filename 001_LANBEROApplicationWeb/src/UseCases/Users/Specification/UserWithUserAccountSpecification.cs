/*
 * Selects users with their UserAccount, Organisation and roles through UserRoles.Role. Users can
 * be found with no criteria, by id within an organisation, by activation code, or by any
 * expression, and every constructor adds the same includes.
 */
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Specification;

public class UserWithUserAccountSpecification : BaseSpecification<User>
{
    public UserWithUserAccountSpecification() {
        Include();
    }

    public UserWithUserAccountSpecification(Guid id, Guid orgId) : base(x => x.Id == id && x.Organisation.Id == orgId) { 
        Include();
    }
    
    /// <summary>
    /// An account whose stored activation code is empty never matches, because of the length check.
    /// </summary>
    public UserWithUserAccountSpecification(string activationCode) : base( x => x.UserAccount != null && x.UserAccount.ActivationCode == activationCode && x.UserAccount.ActivationCode.Length > 0) {
        Include();
    }

    public UserWithUserAccountSpecification(Expression<Func<User, bool>> criteria) : base(criteria) { 
        Include();
    }

    private void Include() {
        AddInclude("UserAccount");
        AddInclude(x => x.Organisation);
        AddInclude("UserRoles.Role");
    }
}
