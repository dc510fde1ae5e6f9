/*
 * Returns one page of plans as PlanDTO. The handler builds an unfiltered specification with
 * features included and projects the query to PlanDTO through AutoMapper's configuration. It then
 * pages the result by PageNumber and PageSize. GetPlansValidation reuses the paginated rules
 * unchanged; GetPlanValidation here applies to GetPlanQuery.
 */
using LANBERO.Shared.DTOs.Plans;
using LANBERO.Shared.Models;
using AutoMapper.QueryableExtensions;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using AutoMapper;
using FluentValidation;

namespace LANBERO.Application.Web.UseCases.Plans.Fetch
{
    public class GetPlansQuery : PaginatedRequest, IRequest<PaginatedList<PlanDTO>>
    {
        public class GetPlansHandler(IUnitOfWork unitOfWork, IMapper mapper) : IRequestHandler<GetPlansQuery, PaginatedList<PlanDTO>>
        {
            private readonly IRepository<Plan> repository = unitOfWork.GetRepository<Plan>();

            public async Task<PaginatedList<PlanDTO>> Handle(GetPlansQuery request, CancellationToken cancellationToken)
            {
                // Build() with no predicate applies no filter, so both public and private plans
                // are listed.
                var specification = GenericSpecification<Plan>.Build().AddIncludes("PlanFeatures.FeatureType");
                return await repository
                    .GetQuery(specification)
                    .ProjectTo<PlanDTO>(mapper.ConfigurationProvider)
                    .PaginatedListAsync(request.PageNumber, request.PageSize);
            }
        }

        public class GetPlansValidation : PaginatedRequestValidation<GetPlansQuery>
        {
        }
    }

    public class GetPlanValidation : AbstractValidator<GetPlanQuery>
    {
        public GetPlanValidation()
        {
            // NotEmpty on a Guid rejects Guid.Empty.
            RuleFor(x => x.PlanId).NotEmpty();
        }
    }
}
