/*
 * Serves plan pricing. One query loads a single plan by id and maps it to a PricingDTO, throwing
 * NotFoundException when the plan is absent, and a validator requires that query's plan id to be
 * non-empty. Another query lists public plans with their features as a paginated PricingDTO list.
 * Its handler first builds feature type objects from database rows by reflection. As each plan is
 * projected, it fills a fresh copy of those objects with that plan's feature key/value rows and
 * attaches them to the plan before mapping.
 */
using FluentValidation;
using AutoMapper;
using MediatR;
using LANBERO.Shared.DTOs;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.Application.Web.UseCases.Plans.Specification;
using LANBERO.Application.Web.UseCases.Plans.Queries;
using LANBERO.Shared.Enums;
using LANBERO.Shared.Models;
using LANBERO.GenericDomain.Entities;
using LANBERO.Application.Common.Exceptions;

namespace LANBERO.Application.Web.UseCases.Pricing.Fetch;

public class GetPricingQuery : IRequest<PricingDTO>
{
    public Guid PlanId { get; set; }

    public class GetPricingQueryHandler : BaseRequestHandler<GetPricingQuery, PricingDTO, Plan>
    {
        private readonly IMapper mapper;

        public GetPricingQueryHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
        {
            this.mapper = mapper;
        }

        protected override async Task<PricingDTO> HandleRequest(GetPricingQuery request, CancellationToken cancellationToken)
        {
            var plan = await repository.SingleAsync(new PlanSpecification(request.PlanId));


            if (plan is null)
            {
              throw new NotFoundException();
                
            }

            return mapper.Map<PricingDTO>(plan);
        }
    }
}

public class GetPricingsQuery : IRequest<PaginatedList<PricingDTO>>
{
    public class GetPricingsQueryHandler : BaseRequestHandler<GetPricingsQuery, PaginatedList<PricingDTO>, Plan>
    {
        private readonly IMapper mapper;

        public GetPricingsQueryHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
        {
            this.mapper = mapper;
        }

        protected override async Task<PaginatedList<PricingDTO>> HandleRequest(GetPricingsQuery request, CancellationToken cancellationToken)
        {

            // Page 1 with 10 items is fixed here and repeated in the returned PaginatedList, so
            // both must change together; the include path expands to PlanFeatures.FeatureType.
            var planSpecification = new GenericSpecification<Plan>(x => x.IsPublic == true)
                                        .AddIncludes(new[] { $"{nameof(Plan.PlanFeatures)}.{nameof(PlanFeature.FeatureType)}" })
                                        .AddPaging(1, 10);

            List<FeatureType> featureTypes = [];

            var featureDbTypes = await unitOfWork.GetGenericRepository<FeatureTypeItem>().Find(x => true);

            foreach (var featureItem in featureDbTypes)
            {
                // Type.GetType needs an assembly-qualified name unless the type lives in the
                // calling assembly or the core library; names that resolve to no type are skipped.
                var type = Type.GetType(featureItem.FeatureTypeName);
                if (type is null) continue;

                var constructorArguments = new object[] { featureItem.Id, featureItem.Name };

                // The resolved type needs a public constructor taking (Id, Name), or Activator
                // throws; instances that are not FeatureType are dropped without error.
                if (Activator.CreateInstance(type, constructorArguments) is FeatureType createdFeature)
                {
                    featureTypes.Add(createdFeature);
                }
            }


            var projectedPlans = await repository.GetQuery(planSpecification).ProjectToListAsync(p =>
            {
                // Clone the feature types so that each plan gets its own instances.
                var currentFeatureTypesState = featureTypes.Select(x => x.Clone() as FeatureType).ToList();

                if (currentFeatureTypesState is null) return;

                // Group the features by type
                var featureGroups = p.PlanFeatures.GroupBy(x => x.FeatureTypeId);

                // Loop through each group and load the values into the relevant FeatureType
                foreach (var featureGroup in featureGroups)
                {
                    // Groups whose FeatureTypeId matches no constructed feature type are ignored,
                    // so rows of unregistered types never reach the plan.
                    var featureType = currentFeatureTypesState.FirstOrDefault(x => x.Id == featureGroup.Key);

                    if (featureType is null) continue;

                    foreach (var feature in featureGroup)
                    {
                        featureType.LoadProperty(feature.FeatureKey, feature.FeatureValue);
                    }
                }

                p.AddFeatureTypes(currentFeatureTypesState.ToArray());
            });

            // Total is read from the specification after the query has run, and the page number
            // and size repeat the paging values set above.
            return new PaginatedList<PricingDTO>(mapper.Map<IList<PricingDTO>>(projectedPlans).AsReadOnly(), planSpecification.Total, 1, 10);
        }
    }
}

public class GetPricingValidation : AbstractValidator<GetPricingQuery>
{
    public GetPricingValidation()
    {
        // NotEmpty rejects Guid.Empty, the default Guid value.
        RuleFor(x => x.PlanId)
            .NotEmpty();
    }
}
