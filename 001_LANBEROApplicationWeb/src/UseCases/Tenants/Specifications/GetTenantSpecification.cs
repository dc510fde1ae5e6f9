using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Tenants.Specifications;

/// <summary>
/// The organisation by id, with its subscription's plan and its admins' accounts and roles.
/// </summary>
public class GetTenantSpecification : BaseSpecification<UserOrganisation>
{
    public GetTenantSpecification(Guid id) : base(x => x.Id == id)
    {
        AddInclude("Subscription.Plan");
        AddInclude("Admins.Admin.UserAccount");
        AddInclude("Admins.Admin.UserRoles.Role");
    }
}
