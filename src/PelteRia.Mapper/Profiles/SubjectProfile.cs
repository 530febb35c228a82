/*
 * Registers AutoMapper maps for subjects: two one-way maps into view models and one map back to
 * the Subject entity.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Subject;

namespace ZenviZa.Mapper.Profiles
{
    public class SubjectProfile : Profile
    {
        public SubjectProfile()
        {
            CreateMap<Sp_GetSubjectByActiveVideo, Api_SubjectViewModel>();
            CreateMap<Subject, SubjectViewModel>();
            // Trims surrounding whitespace from Name and Title before they reach the entity.
            CreateMap<SubjectViewModel, Subject>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name.Trim()))
                .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Title.Trim()));
        }
    }
}
