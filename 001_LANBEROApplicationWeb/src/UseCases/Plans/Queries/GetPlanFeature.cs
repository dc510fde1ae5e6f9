/*
 * Answers a request for one feature of one plan. It reads the plan's feature rows for that feature
 * id and resolves the feature type from the same id through CustomEnumeration.FromValue. It then
 * loads each row's key and value into that type and returns it.
 */
using MediatR;

using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Plans.Queries;

public class GetPlanFeature : IRequest<FeatureType?>
{
    public Guid PlanId { get; set; }

    public int FeatureId { get; set; }

    public class GetPlanFeatureHandler : RequestHandler<GetPlanFeature, PlanFeature, FeatureType?>
    {

        public GetPlanFeatureHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
        {

        }

        protected override async Task<FeatureType?> HandleRequest(GetPlanFeature request, CancellationToken cancellationToken)
        {
            var specification = GenericSpecification<PlanFeature>.Build(x => x.FeatureTypeId == request.FeatureId && x.PlanId == request.PlanId)
                .AddOrderBy(x => x.FeatureTypeId);

            var planFeatures = await repository.Find(specification);

            // The type comes from the requested id rather than from the rows, so when no rows
            // match it is still returned, just with no properties loaded.
            var featureType = CustomEnumeration.FromValue<FeatureType?>(request.FeatureId);

            foreach (var planFeature in planFeatures)
            {
                featureType.LoadProperty(planFeature.FeatureKey, planFeature.FeatureValue);
            }

            return featureType;
        }
    }
}
