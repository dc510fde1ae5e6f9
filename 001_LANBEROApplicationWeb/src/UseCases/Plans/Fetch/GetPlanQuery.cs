/*
 * Loads one plan by id, including its PlanFeatures and each feature's FeatureType, and maps it to
 * PlanDTO. The empty-id check for this query, GetPlanValidation, is declared in the GetPlansQuery
 * file.
 */
using AutoMapper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Plans;

namespace LANBERO.Application.Web.UseCases.Plans.Fetch
{
    public class GetPlanQuery : IRequest<PlanDTO>
    {
        public Guid PlanId { get; set; }

        public class GetPlanHandler(IUnitOfWork unitOfWork, IMapper mapper) : IRequestHandler<GetPlanQuery, PlanDTO>
        {
            private readonly IRepository<Plan> repository = unitOfWork.GetRepository<Plan>();

            public async Task<PlanDTO> Handle(GetPlanQuery request, CancellationToken cancellationToken)
            {
                // The include path loads features and their types together, so the mapped DTO can
                // carry feature data.
                var specification = GenericSpecification<Plan>.Build(x => x.Id == request.PlanId).AddIncludes("PlanFeatures.FeatureType");
                var plan = await repository.SingleAsync(specification);

                return mapper.Map<PlanDTO>(plan);
            }
        }
    }
}
