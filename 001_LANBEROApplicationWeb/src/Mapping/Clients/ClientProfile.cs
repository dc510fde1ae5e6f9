/*
 * Defines AutoMapper maps from organisation, subscription and invoice entities to their DTOs. Only
 * members whose names differ or that come from nested objects are configured. The rest map by
 * matching names.
 */
using AutoMapper;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs;
using LANBERO.Shared.DTOs.Clients;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.Mapping.Clients;

public class ClientProfile : Profile
{
    public ClientProfile()
    {
        CreateMap<UserOrganisation, ClientDTO>()
            .ForMember(dest => dest.OrganisationName, y => y.MapFrom(src => src.Name))
            .ForMember(dest => dest.ParentOrganisationAdminId, y => y.MapFrom(src => src.Admins.Select(a => a.Id).FirstOrDefault()));
        CreateMap<Subscription, SubscriptionDTO>()
            .ForMember(d => d.SubscriptionFees, y => y.MapFrom(s => s.CurrentPlanHistory.Money.Amount))
            .ForMember(d => d.PlanName, y => y.MapFrom(s => s.Plan.Name))
            .ForMember(d => d.PlanDescription, y => y.MapFrom(s => s.Plan.Description));
        CreateMap<Invoice, InvoiceResponse>()
            .ForMember(d => d.Amount, y => y.MapFrom(s => s.Charge.Amount))
            .ForMember(d => d.Currency, y => y.MapFrom(s => s.Charge.Currency));
    }
}
