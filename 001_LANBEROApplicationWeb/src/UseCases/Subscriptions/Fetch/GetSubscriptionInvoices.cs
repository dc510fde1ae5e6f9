/*
 * Lists invoices for one organisation, keeping only those whose organisation has the requesting
 * user among its members. The handler builds a specification with that filter, an include of
 * PlanHistory, no change tracking and newest-first order by CreatedOn. It then projects the rows
 * to InvoiceResponse and pages them.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch
{
	public class GetSubscriptionInvoices : OrganisationRequest, IRequest<PaginatedList<InvoiceResponse>>
	{
		public GetSubscriptionInvoices() { }

		public Guid UserId { get; set; }

		public class GetSubscriptionInvoicesHandler : RequestHandler<GetSubscriptionInvoices, Invoice, PaginatedList<InvoiceResponse>>
		{
			private readonly IMapper mapper;

			public GetSubscriptionInvoicesHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
			{
				this.mapper = mapper;
			}

			protected override async Task<PaginatedList<InvoiceResponse>> HandleRequest(GetSubscriptionInvoices request, CancellationToken cancellationToken)
			{
				var specification = new GenericSpecification<Invoice>(
					x => x.Organisation.Id == request.OrgId && x.Organisation.Users.Any(x => x.Id == request.UserId)
				);
				specification.AddIncludes(nameof(Invoice.PlanHistory)).SetNoTracking().AddOrderByDesc(x => x.CreatedOn);

				// Page number and size are fixed here, so only the first page of at most 24
				// invoices is returned, whatever the request holds.
				return await repository.GetQuery(specification).ProjectTo<InvoiceResponse>(mapper.ConfigurationProvider)
				   .PaginatedListAsync(1, 24);
			}
		}
	}
}
