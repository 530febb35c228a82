/*
 * Registers AutoMapper maps for user view models, mostly by matching member names, with User
 * mapped in both directions.
 */
using System.Collections.Generic;
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.User;

namespace ZenviZa.Mapper.Profiles
{
    public class UserProfile : Profile
    {
        public UserProfile()
        {
            CreateMap<User, UserViewModel>().ReverseMap();
            CreateMap<Sp_GetOperator, GetOperatorViewModel>();
            CreateMap<Sp_GetProfile, UserProfileViewModel>();
            // UnAssignedPlans arrives as JSON text. A null value stays null; any other value is
            // deserialized into a list of UnAssignedPlan.
            CreateMap<Sp_GetPagedUser, UserListViewModel>().ForMember(dest => dest.UnAssignedPlans, opt => opt.MapFrom(src => src.UnAssignedPlans == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<List<UnAssignedPlan>>(src.UnAssignedPlans)));
        }
    }
}
