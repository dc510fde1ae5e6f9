/*
 * Returns the default plan, which is the single private plan whose monthly price amount is zero.
 * It is loaded with its features and their types and mapped to PlanDTO.
 */
using AutoMapper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Plans;

namespace LANBERO.Application.Web.UseCases.Plans.Fetch
{
    public class GetDefaultPlan : IRequest<PlanDTO>
    {
        public class GetDefaultPlanHandler(IUnitOfWork unitOfWork, IMapper mapper) : IRequestHandler<GetDefaultPlan, PlanDTO>
        {
            private readonly IRepository<Plan> repository = unitOfWork.GetRepository<Plan>();

            public async Task<PlanDTO> Handle(GetDefaultPlan request, CancellationToken cancellationToken)
            {
                // Both conditions must hold: a public free plan or a private paid plan does not
                // match. SingleAsync expects exactly one such plan.
                var specification = GenericSpecification<Plan>.Build(
                    x => x.IsPublic == false && x.MonthlyPrice!.Amount == 0)
                    .AddIncludes("PlanFeatures.FeatureType");
                var plan = await repository.SingleAsync(specification);
                return mapper.Map<PlanDTO>(plan);
            }
        }
    }
}
