/*
 * Builds the full list of feature types, with one plan's stored values filled in. First it creates
 * a FeatureType instance for every stored FeatureTypeItem by resolving the item's type name
 * through reflection. It then loads the plan's PlanFeature rows ordered by type id, groups them by
 * type, and passes each key/value to the matching instance through LoadProperty. Types with no
 * rows for this plan are still returned, unfilled. The paging fields inherited from
 * PaginatedRequest are not read.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Plans.Queries
{
    public class GetPlanFeatures : PaginatedRequest, IRequest<IEnumerable<FeatureType>>
    {
        public Guid PlanId { get; set; }

        public class GetPlanFeaturesHandler(IUnitOfWork unitOfWork) : RequestHandler<GetPlanFeatures, PlanFeature, IEnumerable<FeatureType>>(unitOfWork)
        {
            protected async override Task<IEnumerable<FeatureType>> HandleRequest(GetPlanFeatures request, CancellationToken cancellationToken)
            {
                List<FeatureType> featureTypes = [];

                var featureTypeRepository = unitOfWork.GetGenericRepository<FeatureTypeItem>();

                foreach (var item in await featureTypeRepository.Find(x => true))
                {
                    // Type.GetType returns null for a name it cannot resolve, and such items are
                    // skipped without error.
                    var type = Type.GetType(item.FeatureTypeName);

                    if (type is not null)
                    {
                        // The resolved type needs a constructor that accepts the item's Id and
                        // Name, otherwise CreateInstance throws. An instance that is not a
                        // FeatureType is dropped.
                        var instance = Activator.CreateInstance(type, item.Id, item.Name);

                        if (instance is FeatureType featureType)
                        {
                            featureTypes.Add(featureType);
                        }
                    }
                }

                var planFeatureSpec = GenericSpecification<PlanFeature>.Build(x => x.PlanId == request.PlanId)
                    .AddOrderBy(x => x.FeatureTypeId);

                var planFeatures = await repository.Find(planFeatureSpec);

                foreach (var featureGroup in planFeatures.GroupBy(x => x.FeatureTypeId))
                {
                    // Rows whose type id has no instance are ignored through the null-conditional
                    // call. For example, rows for a type whose name failed to resolve are never
                    // loaded.
                    var featureType = featureTypes.FirstOrDefault(x => x.Id == featureGroup.Key);
                    foreach (var feature in featureGroup)
                    {
                        featureType?.LoadProperty(feature.FeatureKey, feature.FeatureValue);
                    }
                }

                return featureTypes;
            }
        }
    }
}
