/*
 * Fetches one subscription by id and maps it to SubscriptionDTO. SubscriptionSpecification loads
 * the subscription's Plan and CurrentPlanHistory along with it. The result of SingleAsync is
 * passed to Guard.Against.Null before mapping. The validator checks the query's Id.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Subscriptions.Specification;
using LANBERO.Domain.Guards;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch
{
	public class GetSubscriptionQuery : IRequest<SubscriptionDTO>
	{
		public Guid Id { get; set; }

		public class GetSubscriptionHandler : RequestHandler<GetSubscriptionQuery, Subscription, SubscriptionDTO>
		{
			private readonly IMapper mapper;
			public GetSubscriptionHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
			{
				this.mapper = mapper;
			}

			protected override async Task<SubscriptionDTO> HandleRequest(GetSubscriptionQuery request, CancellationToken cancellationToken)
			{
				var entity = await repository.SingleAsync(new SubscriptionSpecification(request.Id));
				Guard.Against.Null(entity);
				return mapper.Map<SubscriptionDTO>(entity);
			}
		}
	}

	public class GetSubscriptionValidation : AbstractValidator<GetSubscriptionQuery>
	{
		public GetSubscriptionValidation()
		{
			// For a Guid, NotEmpty fails when the id equals Guid.Empty, so an all-zero id does not
			// pass validation.
			RuleFor(x => x.Id).NotEmpty();
		}
	}
}
