/*
 * Creates a client organisation under an existing organisation, together with its first admin user
 * and that user's account, then saves it and returns the mapped ClientDTO. The handler builds the
 * whole object graph in memory, raises a ClientCreatedEvent on it, and persists it with one
 * repository add followed by one unit-of-work save. AddClientValidation sets the input limits for
 * the same request.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.ValueObjects;
using LANBERO.Shared.DTOs.Clients;
using LANBERO.GenericDomain.Entities;
using LANBERO.Domain.Web.Events;
using LANBERO.Shared.Enums;
using Utilities;

namespace LANBERO.Application.Web.UseCases.Clients.Create;

public class AddClient : OrganisationRequest, IRequest<ClientDTO>
{
    public required string OrganisationName { get; set; }
    public required string ContactFirstName { get; set; }
    public required string ContactLastName { get; set; }
    public required string ContactEmail { get; set; }
    public OrganisationTypeId OrganisationType { get; set; }
    public Guid UserId { get; set; }

    public class AddClientHandler : IRequestHandler<AddClient, ClientDTO>
    {
        private readonly IRepository<UserOrganisation> repository;
        private readonly IUnitOfWork unitOfWork;
        private readonly IMapper mapper;

        public AddClientHandler(IUnitOfWork unitOfWork, IMapper mapper)
        {
            this.unitOfWork = unitOfWork;
            this.mapper = mapper;
            repository = unitOfWork.GetRepository<UserOrganisation>();

        }

        public async Task<ClientDTO> Handle(AddClient request, CancellationToken cancellationToken)
        {
            // OrgId, inherited from OrganisationRequest, identifies the parent organisation that
            // the new client is attached to.
            var organisation = await repository.SingleAsync(x => x.Id == request.OrgId);
            var clientOrganisation = new UserOrganisation(request.OrganisationName, new List<User>());
            clientOrganisation.SetOrganisationType(request.OrganisationType);
            clientOrganisation.SetParentOrganisation(organisation);
            clientOrganisation.SetApiKey(CodeGeneratorUtility.GetCode(null, 240, true, 3));


            var admin = new User(request.ContactFirstName, request.ContactLastName, EmailAddress.Create(request.ContactEmail).Value, clientOrganisation);
            clientOrganisation.SetAdminUser(admin);

            // A generated password code is hashed with BCrypt, and only the hash is stored on the
            // account.
            var passwordCode = PasswordUtility.GetSecurePasswordCode();
            var hashedPassword = PasswordUtility.BCryptHashPassword(passwordCode);

            // The account is created with a code from CodeGeneratorUtility seeded with "REG", plus
            // the hashed password.
            var account = new UserAccount(CodeGeneratorUtility.GetCode("REG", 12, true, 3), hashedPassword);
            admin.AddUserAccount(account);

            // The event is attached to the entity before it is added and saved.
            clientOrganisation.AddDomainEvent(new ClientCreatedEvent(clientOrganisation));

            await repository.Add(clientOrganisation);
            await ResultExtensions.For(Result.GetResult, unitOfWork);
            return mapper.Map<ClientDTO>(clientOrganisation);
        }
    }
}
public class AddClientValidation : AbstractValidator<AddClient>
{
    public AddClientValidation()
    {
        // Each text field must be present and at most 150 characters long.
        RuleFor(x => x.ContactEmail).NotEmpty().MaximumLength(150);
        RuleFor(x => x.ContactFirstName).NotEmpty().MaximumLength(150);
        RuleFor(x => x.ContactLastName).NotEmpty().MaximumLength(150);
        RuleFor(x => x.OrganisationName).NotEmpty().MaximumLength(150);
        // Collective and Root are rejected, so a client can be any other organisation type.
        RuleFor(x => x.OrganisationType).NotEqual(OrganisationTypeId.Collective).NotEqual(OrganisationTypeId.Root);
        RuleFor(x => x.UserId).NotEmpty();
        RuleFor(x => x.OrgId).NotEmpty();
    }
}
