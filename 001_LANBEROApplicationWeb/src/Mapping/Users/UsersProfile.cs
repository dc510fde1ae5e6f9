/*
 * Configures an AutoMapper map from User to UserDTO, flattening role names, the email address
 * string and two account flags; other members map by convention.
 */
using  LANBERO.Shared.DTOs.Users;
using AutoMapper;
using LANBERO.GenericDomain.Entities;


namespace LANBERO.Application.Web.Mapping.Users;
public class UsersProfile : Profile
{
    public UsersProfile()
    {
        CreateMap<User, UserDTO>()
            .ForMember(dest => dest.Roles, opt => opt.MapFrom(src => src.UserRoles.Select(x => x.Role.Name)))
            .ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.EmailAddress.Address))
            .ForMember(dest => dest.EmailVerified, opt => opt.MapFrom(src => src.UserAccount != null ? src.UserAccount.AccountActivated : false))
            .ForMember(dest => dest.AccountLocked, opt => opt.MapFrom(src => src.UserAccount != null ? src.UserAccount.AccountLocked : false));
               
               
    }

 
}
