/*
 * Upserts a plan's feature values. The handler loads the plan with its PlanFeatures and their
 * FeatureType. For each key/value pair that each submitted FeatureType yields, it either adds a
 * new PlanFeature or overwrites the value of the first existing row with the same feature type id
 * and key. All changes are saved once at the end through ResultExtensions.For. A failure whose
 * base message is "No changes was made" is swallowed, so resubmitting unchanged values completes
 * without error.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.Domain.ValueObjects;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Plans.Commands
{
    public class StoreFeatures : IRequest
    {
        public Guid PlanId { get; set; }

        public IEnumerable<FeatureType> FeatureTypes { get; set; } = new List<FeatureType>();

        public class StoreFeaturesHandler(IUnitOfWork unitOfWork) : RequestHandler<StoreFeatures, Plan>(unitOfWork)
        {
            protected async override Task HandleRequest(StoreFeatures request, CancellationToken cancellationToken)
            {
                // The existing features must be loaded here; the match below only searches
                // plan.PlanFeatures in memory.
                var specification = new GenericSpecification<Plan>(x => x.Id == request.PlanId).AddIncludes("PlanFeatures.FeatureType");
                // An unknown PlanId throws before any feature is touched.
                var plan = await repository.SingleAsync(specification) ?? throw new Exception("Unknown plan");

                var planFeatureRepo = unitOfWork.GetRepository<PlanFeature>();
                try
                {
                    foreach (var feature in request.FeatureTypes)
                    {
                        var pairs = feature.GetKeyValuePairs();
                        foreach (var pair in pairs)
                        {
                            // Matching needs both the type id and the key. For example, if a type
                            // yields pairs A=1 and B=2 and only A is stored, A's value is
                            // overwritten and a row for B is added.
                            var planFeature = plan.PlanFeatures.FirstOrDefault(x => x.FeatureTypeId == feature.Id && x.FeatureKey == pair.Key);
                            if (planFeature is null)
                            {
                                var newPlanFeature = PlanFeature.CreateFeature(plan, new FeatureTypeItem(feature.Id, feature.Name), pair.Key, pair.Value);
                                await planFeatureRepo.Add(newPlanFeature);
                            }
                            else
                            {
                                planFeature.FeatureValue = pair.Value;
                                planFeatureRepo.Update(planFeature);
                            }
                        }
                    }

                    // The commit runs once, after every add and update has been queued, so the
                    // whole request is persisted together.
                    await ResultExtensions.For(Result.GetResult, unitOfWork, true);
                }
                catch (Exception ex)
                {
                    // Only this exact base message is ignored; any other exception is rethrown
                    // with its original stack.
                    if (ex.GetBaseException().Message != "No changes was made")
                        throw;
                }
            }
        }
    }
}
