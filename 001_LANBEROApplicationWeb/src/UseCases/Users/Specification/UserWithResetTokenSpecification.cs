/*
 * Selects a user by id, optionally limited to one organisation, with its UserAccount and its roles
 * through UserRoles.Role included by both constructors.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Specification;

public class UserWithResetTokenSpecification : BaseSpecification<User>
{
    public UserWithResetTokenSpecification(Guid id, Guid orgId) 
    :base( x => x.Id==id && x.Organisation.Id == orgId) {
        Include();
    }

    public UserWithResetTokenSpecification(Guid id)  : base(x => x.Id == id) {
        Include();
    }

    private void Include( ) {
        AddInclude("UserAccount");
        AddInclude("UserRoles.Role");
    }
}
