/*
 * Updates an existing user in an organisation from a UserDTO: lock and email-verified flags, names
 * and, optionally, the role set. The handler loads the user through
 * UserWithResetTokenSpecification and applies the setters. It then reconciles role mappings
 * through the UserRoleMapping repository, resolving new role names by publishing
 * GetUserRoleTypeEvent. Finally it marks the user updated and passes the unit of work and the
 * user's id to ResultExtensions.For.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;
using LANBERO.Shared.DTOs.Users;
using LANBERO.Application.Web.UseCases.Users.Specification;
using LANBERO.Domain.Events;

namespace LANBERO.Application.Web.UseCases.Users.Create
{
    public class PatchUserCommand : OrganisationRequest, IRequest
    {
        public required UserDTO UserDto { get; set; }


        public class PatchUserCommandHandler : BaseRequestHandler<PatchUserCommand, User>
        {
            private readonly IMediator mediator;

            public PatchUserCommandHandler(IUnitOfWork unitOfWork, IMediator mediator) : base(unitOfWork)
            {
                this.mediator = mediator;
            }

            protected override async Task HandleRequest(PatchUserCommand request, CancellationToken cancellationToken)
            {

                // A missing OrgId is passed as Guid.Empty; when no user matches, a
                // ValidationException is thrown.
                var existingUser = await repository.SingleAsync(new UserWithResetTokenSpecification(request.UserDto.Id, request.OrgId.HasValue ? request.OrgId.Value : Guid.Empty)) ?? throw new ValidationException("User does not exist");

                existingUser.SetAccountLock(request.UserDto.AccountLocked);
                existingUser.SetEmailVerified(request.UserDto.EmailVerified);
                existingUser.SetFirstName(request.UserDto.FirstName);
                existingUser.SetLastName(request.UserDto.LastName);
                // Null Roles leaves role mappings untouched, while a list replaces them. Example:
                // existing A and B, requested B and C: the mapping for A is removed, B stays, and
                // C is looked up and added. An empty list removes every mapping.
                if (request.UserDto.Roles != null)
                {
                    var mappingsToRemove = existingUser.UserRoles.Where(x => request.UserDto.Roles.Any(y => y == x.Role.Name)).ToList();
                    var mappingsToKeep = existingUser.UserRoles.Except(mappingsToRemove).ToList();
                    var rolesToAdd = request.UserDto.Roles.Where(x => !existingUser.UserRoles.Any(y => y.Role.Name == x)).ToList();
                    unitOfWork.GetRepository<UserRoleMapping>().RemoveRange(mappingsToKeep);

                    foreach (var role in rolesToAdd)
                    {
                        var roleRequest = new UserRoleTypeRequest(role);
                        await mediator.Publish(new GetUserRoleTypeEvent(roleRequest), cancellationToken);
                        // Role names the event leaves unresolved are skipped silently.
                        if (roleRequest.UserRole != null)
                        {
                            var mapping = UserRoleMapping.Create(existingUser, roleRequest.UserRole);
                            await unitOfWork.GetRepository<UserRoleMapping>().Add(mapping);
                        }
                    }
                }

                repository.Update(existingUser);
                await ResultExtensions.For(Result<Guid>.GetResult, unitOfWork, existingUser.Id);
            }

        }

    }
}
