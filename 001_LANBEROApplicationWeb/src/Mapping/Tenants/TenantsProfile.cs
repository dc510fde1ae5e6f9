/*
 * Configures how an organisation record maps to the tenant DTO. Billing fields come from the
 * subscription's plan, and the admin comes from the organisation's first admin link. Without a
 * subscription, the billing members fall back to an empty currency, zero fees and the default
 * billing cycle. The static GetAdminUser helper supplies the Admin member and gives null when
 * there are no admins.
 */
using AutoMapper;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.DTOs.Users;

namespace LANBERO.Application.Web.Mapping.Tenants
{
    public class TenantsProfile : Profile
    {
        public TenantsProfile()
        {


            // Both Currency and SubscriptionFees read the monthly price, so a subscription on a
            // yearly cycle still shows the monthly amount as its fee.
            CreateMap<UserOrganisation, TenantDTO>()
                .ForMember(dest => dest.Currency, y => y.MapFrom(src =>
                       src.Subscription != null ? src.Subscription.Plan.MonthlyPrice.Currency : String.Empty))
                .ForMember(dest => dest.SubscriptionFees, y => y.MapFrom(src =>
                       src.Subscription != null ? src.Subscription.Plan.MonthlyPrice.Amount : 0))
                .ForMember(dest => dest.BillingCycle, y => y.MapFrom(src =>
                       src.Subscription != null ? src.Subscription.BillingCycle : default))
                .ForMember(dest => dest.PlanName, y => y.MapFrom(src =>
                    src.Subscription.Plan.Name))
                .ForMember(dest => dest.Admin, y => y.MapFrom(src =>
                    GetAdminUser(src)))
                .ForMember(dest => dest.ExternalId, y => y.MapFrom(src =>
                    src.ExternalUserId))
                .ForMember(dest => dest.CreatedOn, y => y.MapFrom(src =>
                    src.CreatedOn));
        }

        /// <summary>
        /// Takes the first entry of Admins, so when there are several admins the result depends on
        /// the collection's order. A null or empty collection gives null instead of throwing.
        /// </summary>
        private static User? GetAdminUser(UserOrganisation organisation)
        {
            if (organisation.Admins != null && organisation.Admins.Count > 0)
            {
                var admin = organisation.Admins.First();
                return admin.Admin;
            }

            return null;
        }

        private UserDTO GetAdmin(UserOrganisation organisation)
        {
            if (organisation.Admins != null && organisation.Admins.Count > 0)
            {
                var admin = organisation.Admins.First();

                var dest = new UserDTO
                {
                    Email = admin.Admin.EmailAddress.Address,
                    FirstName = admin.Admin.FirstName,
                    LastName = admin.Admin.LastName,
                    AccountLocked = admin.Admin.UserAccount.AccountLocked,
                    EmailVerified = admin.Admin.UserAccount.AccountActivated
                };

                return dest;
            }

            return null;
        }
    }
}
