/*
 * Registers AutoMapper maps between the Age entity and AgeViewModel, in both directions.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Age;

namespace ZenviZa.Mapper.Profiles
{
    public class AgeProfile : Profile
    {
        public AgeProfile()
        {
            CreateMap<Age, AgeViewModel>();
            // Writing back to the entity trims surrounding whitespace from Name and Title.
            CreateMap<AgeViewModel, Age>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name.Trim()))
                .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Title.Trim()));
        }
    }
}
