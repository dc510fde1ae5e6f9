/*
 * Renames a tenant and sets its external id. The handler loads the UserOrganisation by the DTO's
 * id and throws a ValidationException when none is found. It then applies the name and external
 * id, updates the entity and awaits the unit of work for its id. The validator requires the id and
 * the admin's first name, last name and email.
 */
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Tenants.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Application.Web.UseCases.Tenants.Commands
{
	public class UpdateTenantCommand : IRequest
	{
		public required TenantDTO Tenant { get; set; }

		public class UpdateTenantCommandHandler : BaseRequestHandler<UpdateTenantCommand, UserOrganisation>
		{
			public UpdateTenantCommandHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
			{
			}

			protected override async Task HandleRequest(UpdateTenantCommand request, CancellationToken cancellationToken)
			{
				var tenant = await repository.SingleAsync(new GetTenantSpecification(request.Tenant.Id))
				   ?? throw new ValidationException("No such tenant exists");

				// A blank or whitespace name falls back to the admin's full name, so first name A
				// and last name B give "A B's Organisation". The validator keeps both name parts
				// non-empty.
				tenant.SetName(string.IsNullOrWhiteSpace(request.Tenant.Name) ? $"{request.Tenant.Admin.FirstName} {request.Tenant.Admin.LastName}'s Organisation" : request.Tenant.Name);
				// A null external id is stored as an empty string.
				tenant.SetExternalId(request.Tenant.ExternalId ?? string.Empty);
				repository.Update(tenant);
				await unitOfWork.For(tenant.Id);
			}
		}
	}

	public class UpdateTenantCommandValidator : AbstractValidator<UpdateTenantCommand>
	{
		public UpdateTenantCommandValidator()
		{
			RuleFor(x => x.Tenant).NotNull();
			RuleFor(x => x.Tenant.Id).NotEmpty();
			RuleFor(x => x.Tenant.Admin).NotNull();
			RuleFor(x => x.Tenant.Admin.FirstName).NotEmpty();
			RuleFor(x => x.Tenant.Admin.LastName).NotEmpty();
			RuleFor(x => x.Tenant.Admin.Email).NotEmpty();
		}
	}
}
