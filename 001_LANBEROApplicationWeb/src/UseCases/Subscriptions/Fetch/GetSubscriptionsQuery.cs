/*
 * Returns one page of all subscriptions as SubscriptionDTO. The parameterless
 * SubscriptionSpecification adds no filter but includes Plan and CurrentPlanHistory. ProjectTo
 * makes the mapping part of the query, so the page is built from projected rows. Page number and
 * size come from the request's PaginatedRequest fields.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;

using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Subscriptions.Specification;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch
{
	public class GetSubscriptionsQuery : PaginatedRequest, IRequest<PaginatedList<SubscriptionDTO>>
	{
		public GetSubscriptionsQuery() { }

		public class GetSubscriptionsHandler : RequestHandler<GetSubscriptionsQuery, Subscription, PaginatedList<SubscriptionDTO>>
		{
			private readonly IMapper mapper;
			public GetSubscriptionsHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
			{
				this.mapper = mapper;
			}

			protected override async Task<PaginatedList<SubscriptionDTO>> HandleRequest(GetSubscriptionsQuery request, CancellationToken cancellationToken)
			{
				return await repository.GetQuery(new SubscriptionSpecification()).ProjectTo<SubscriptionDTO>(mapper.ConfigurationProvider)
					 .PaginatedListAsync(request.PageNumber, request.PageSize);
			}
		}
	}
}
