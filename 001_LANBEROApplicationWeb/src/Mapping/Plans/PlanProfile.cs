/*
 * Configures AutoMapper maps from the Plan and PlanFeature entities to their DTOs. Each price
 * value object is split into a separate amount member and currency member. The pricing map takes
 * its feature list from the static GetFeatures helper, which turns each of the plan's features
 * into its display form.
 */
using AutoMapper;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs;
using LANBERO.Shared.DTOs.Plans;

namespace LANBERO.Application.Web.Mapping.Plans;

public class PlanProfile : Profile
{
    public PlanProfile()
    {
        CreateMap<Plan, PlanDTO>()
           .ForMember(x => x.MonthlyPrice, y => y.MapFrom(src => src.MonthlyPrice.Amount))
           .ForMember(x => x.YearlyPrice, y => y.MapFrom(src => src.YearlyPrice.Amount))
           .ForMember(x => x.MonthlyCurrency, y => y.MapFrom(src => src.MonthlyPrice.Currency))
           .ForMember(x => x.YearlyCurrency, y => y.MapFrom(src => src.YearlyPrice.Currency));

        CreateMap<PlanFeature, PlanFeatureDTO>()
            .ForMember(d => d.Feature, s => s.MapFrom(s => s.FeatureType));

        // The pricing view has a single Currency, taken from the monthly price; the yearly price
        // supplies only its amount.
        CreateMap<Plan, PricingDTO>()
            .ForMember(d => d.Title, s => s.MapFrom(s => s.Name))
            .ForMember(d => d.Currency, s => s.MapFrom(s => s.MonthlyPrice.Currency))
            .ForMember(d => d.MonthlyPrice, s => s.MapFrom(s => s.MonthlyPrice.Amount))
            .ForMember(d => d.YearlyPrice, s => s.MapFrom(s => s.YearlyPrice.Amount))
            .ForMember(d => d.Id, s => s.MapFrom(s => s.Id))
            .ForMember(d => d.Features, s => s.MapFrom(s => GetFeatures(s)));
            
    }

    /// <summary>
    /// Yields one display entry per feature, in the order plan.GetFeatures() returns them, passing
    /// each feature its own Id. The ! only silences the nullable warning and performs no null
    /// check.
    /// </summary>
    public static IEnumerable<PricingFeatureResponse> GetFeatures(Plan plan)
    {
        return plan.GetFeatures()
                    .Select(x => x.GetDisplay(x.Id)!);
    }
}
