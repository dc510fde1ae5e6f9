/*
 * Returns the permission type names a user holds within an organisation. The user is loaded with
 * roles, their permissions and permission types through one include path, and the result is
 * flattened into a single sequence.
 */
using System.Linq.Expressions;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Permissions.Queries;

public class GetUserPermissions : OrganisationRequest, IRequest<IEnumerable<string>>
{
    public Guid UserId { get; set; }

    public class GetUserPermissionsHandler : RequestHandler<GetUserPermissions, User, IEnumerable<string>>
    {
        public GetUserPermissionsHandler(IUnitOfWork unitOfWork) : base(unitOfWork) { }

        protected override async Task<IEnumerable<string>> HandleRequest(GetUserPermissions request, CancellationToken cancellationToken)
        {
            var spec = new GenericSpecification<User>(x => x.Organisation.Id == request.OrgId && x.Id == request.UserId)
                .AddIncludes(["UserRoles.Role.Permissions.PermissionType"]);

            var user = await repository.FirstAsync(spec);

            // A user not found in that organisation yields an empty sequence rather than an error.
            if (user is null) return [];

            // Names are not deduplicated, so a permission granted by two roles appears twice.
            return user.UserRoles.SelectMany(x => x.Role.Permissions.Select(y => y.PermissionType.Name));
        }
    }
}
