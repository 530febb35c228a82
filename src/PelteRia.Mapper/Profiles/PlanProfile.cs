/*
 * Registers one-way AutoMapper maps into plan view models. Plan and Sp_GetActivePlan both feed the
 * same PlanClientViewModel, copying members by name.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Plan;

namespace ZenviZa.Mapper.Profiles
{
    public class PlanProfile : Profile
    {
        public PlanProfile()
        {
            CreateMap<Plan, PlanClientViewModel>();
            CreateMap<Sp_GetActivePlan, PlanClientViewModel>();
            CreateMap<Sp_GetRemainingDaysPlan, RemainingDaysPlanViewModel>();
        }
    }
}
