/*
 * Creates a user inside the organisation reached through a given admin, gives it a generated
 * account, attaches the requested roles and returns the new user's id. The handler takes its
 * repositories from the unit of work once, in the constructor. Handle finds the organisation and
 * builds the user. It resolves each role name by publishing an event that fills in a shared
 * request object, records a creation event, adds the user and passes the unit of work to
 * ResultExtensions.For. AddUserValidation checks the raw fields first.
 */
using AutoMapper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Web.Events;
using LANBERO.Domain.ValueObjects;
using FluentValidation;
using LANBERO.GenericDomain.Entities;
using MediatR;
using LANBERO.Domain.Guards;
using LANBERO.Shared.Enums;
using Utilities;
using LANBERO.Domain.Events;

namespace LANBERO.Application.Web.UseCases.Users.Create
{
    public class AddUserCommand : OrganisationRequest, IRequest<Guid>
    {
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public required string Email { get; set; }
        public required Guid AdminUserId { get; set; }

        public IEnumerable<string>? Roles { get; set; }
        public Guid? Id { get; set; }

        public class AddUserHandler : IRequestHandler<AddUserCommand, Guid>
        {
            private readonly IUnitOfWork unitOfWork;
            private readonly IMapper mapper;
            private readonly IMediator mediator;
            private readonly IRepository<User> repository;
            private readonly IRepository<UserOrganisation> organisationRepository;

            public AddUserHandler(IUnitOfWork unitOfWork, IMapper mapper, IMediator mediator)
            {
                this.unitOfWork = unitOfWork;
                this.mapper = mapper;
                this.mediator = mediator;
                repository = unitOfWork.GetRepository<User>();
                this.organisationRepository = unitOfWork.GetRepository<UserOrganisation>();
            }

            public async Task<Guid> Handle(AddUserCommand request, CancellationToken cancellationToken)
            {
                // The organisation is matched through its admins: one admin must have Id equal to
                // AdminUserId and also belong to OrgId, so an admin of another organisation does
                // not match.
                var organisation = await organisationRepository.SingleAsync(x => x.Admins.Any(x => x.Admin.Id == request.AdminUserId && x.Admin.Organisation.Id == request.OrgId)
                );

                var user = new User(request.FirstName, request.LastName, EmailAddress.Create(request.Email).Value, organisation);

                // A caller-supplied Id replaces the entity's own only when it is present and not
                // Guid.Empty.
                if (request.Id.HasValue && request.Id != Guid.Empty)
                    user.SetId(request.Id.Value);

                var pwd = PasswordUtility.GetSecurePasswordCode();
                // Only the BCrypt hash of the generated password goes into the account.
                var hashPwd = PasswordUtility.BCryptHashPassword(pwd);
                var code = CodeGeneratorUtility.GetCode("REG");

                var account = new UserAccount(code, hashPwd);
                user.AddUserAccount(account);

                if (request.Roles != null)
                {
                    foreach (var role in request.Roles)
                    {
                        var roleRequest = new UserRoleTypeRequest(role);
                        // After publishing, the code reads UserRole back from roleRequest, so
                        // whatever handles the event must set it there; when it stays null the
                        // role is skipped without error.
                        await mediator.Publish(new GetUserRoleTypeEvent(roleRequest), cancellationToken);
                        if(roleRequest.UserRole != null)
                        {
                            user.AddRole(UserRoleMapping.Create(user, roleRequest.UserRole));
                        }

                    }
                }
                user.AddDomainEvent(new UserCreatedEvent(user));
                
                await repository.Add(user);
                await ResultExtensions.For(Result.GetResult, unitOfWork);

                return user.Id;
            }
        }

    }

    public class AddUserValidation : AbstractValidator<AddUserCommand>
    {
        public AddUserValidation()
        {
            RuleFor(v => v.FirstName).MaximumLength(100).NotEmpty();
            RuleFor(v => v.LastName).MaximumLength(100).NotEmpty();
            RuleFor(v => v.Email).MaximumLength(100).NotEmpty();
            RuleFor(x => x.AdminUserId).NotEmpty();
            RuleFor(x => x.OrgId).NotNull().NotEmpty();
        }
    }
}
