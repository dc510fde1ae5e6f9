/*
 * Loads one tenant, as a UserOrganisation, by id through GetTenantSpecification and maps it to
 * TenantDTO. The validator requires the tenant id.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Tenants.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.UseCases.Tenants.Queries
{
	public class GetTenantQuery : IRequest<TenantDTO>
	{
		public required Guid TenantId { get; set; }

		/// <summary>
		/// The primary constructor passes unitOfWork to the base handler, which supplies
		/// repository, and copies mapper into a field.
		/// </summary>
		public class GetTenantQueryHandler(IUnitOfWork unitOfWork, IMapper mapper) : BaseRequestHandler<GetTenantQuery, TenantDTO, UserOrganisation>(unitOfWork)
		{
			private readonly IMapper mapper = mapper;

			protected override async Task<TenantDTO> HandleRequest(GetTenantQuery request, CancellationToken cancellationToken)
			{
				var tenant = await repository.SingleAsync(new GetTenantSpecification(request.TenantId));

				return mapper.Map<TenantDTO>(tenant);
			}
		}
	}

	public class GetTenantValidator : AbstractValidator<GetTenantQuery>
	{
		public GetTenantValidator()
		{
			// A Guid.Empty id fails NotEmpty and reports the message shown.
			RuleFor(x => x.TenantId)
				.NotEmpty().WithMessage("Tenant Id required");
		}
	}
}
