/*
 * Records a user import file location for an organisation and raises an import-created event on
 * it. The handler inherits unitOfWork and the repository it adds to from BaseRequestHandler. It
 * loads the organisation by OrgId, builds the file, links the organisation, attaches
 * UserFileImportCreatedEvent, adds the file and passes the unit of work to ResultExtensions.For.
 * The validator extends OrganisationRequestValidator and adds only the FileLocation check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.Common.Validators;
using LANBERO.Domain.Guards;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Events;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common.Requests;

namespace LANBERO.Application.Web.UseCases.Users.Create
{
    public class CreateUserImportFileCommand : OrganisationRequest, IRequest
    {
            public required string FileLocation { get; set; }

            public class CreateUserImportFileCommandHandler : BaseRequestHandler<CreateUserImportFileCommand, UserImportFile>
        {
            public CreateUserImportFileCommandHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }

                protected override async Task HandleRequest(CreateUserImportFileCommand request, CancellationToken cancellationToken)
            {
                var organisation = await unitOfWork.GetRepository<UserOrganisation>().SingleAsync(x => x.Id == request.OrgId);
                // Guard.Against.Null stops the request when no organisation matches OrgId, before
                // any file is created.
                Guard.Against.Null(organisation);
                var importFile = UserImportFile.Create(request.FileLocation);
                importFile.SetOrganisation(organisation);
                importFile.AddDomainEvent(new UserFileImportCreatedEvent(importFile));

                await repository.Add(importFile);
                await ResultExtensions.For(Result.GetResult, unitOfWork);
            }
        }

    }

    public class CreateUserImportFileCommandValidator : OrganisationRequestValidator<CreateUserImportFileCommand>
    {
            public CreateUserImportFileCommandValidator()
        {
            RuleFor(x => x.FileLocation).NotEmpty();
        }
        }

}
