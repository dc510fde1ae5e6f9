/*
 * Fetches the subscription of the request's organisation, provided the given user belongs to it,
 * and maps it to a SubscriptionDTO. The organisation id comes from OrganisationRequest, and a
 * validator requires a non-empty user id.
 */
using FluentValidation;
using AutoMapper;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.Domain.Guards;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch;

public class GetUserSubscriptionQuery: OrganisationRequest, IRequest<SubscriptionDTO>
{
    public Guid UserId { get; set; }

    public class GetUserSubscriptionHandler : BaseRequestHandler<GetUserSubscriptionQuery, SubscriptionDTO, Subscription>
    {
        private readonly IMapper mapper;

        public GetUserSubscriptionHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
        {
            this.mapper = mapper;
        }

        protected override async Task<SubscriptionDTO> HandleRequest(GetUserSubscriptionQuery request, CancellationToken cancellationToken)
        {
            // Both conditions must hold, so a user outside the organisation finds nothing even
            // when that organisation has a subscription.
            GenericSpecification<Subscription> specification =
                new GenericSpecification<Subscription>(x => x.Organisation.Id == request.OrgId && x.Organisation.Users.Any(x => x.Id == request.UserId));

            // Plan and CurrentPlanHistory are loaded with the subscription; the entity is not
            // tracked, since nothing is saved here.
            specification.AddIncludes([nameof(Subscription.Plan), nameof(Subscription.CurrentPlanHistory)])
                .SetNoTracking();

            var result = await repository.SingleAsync(specification);

            // An empty result is stopped here by Guard.Against.Null instead of being mapped.
            Guard.Against.Null(result);

            return mapper.Map<SubscriptionDTO>(result);
        }
    }
}

public class GetUserSubscriptionValidation : AbstractValidator<GetUserSubscriptionQuery>
{
    public GetUserSubscriptionValidation()
    {
        RuleFor(x => x.UserId)
            .NotEmpty();
    }
}
