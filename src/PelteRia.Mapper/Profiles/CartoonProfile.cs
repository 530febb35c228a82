/*
 * Configures AutoMapper maps into cartoon view models. The Sp_ source types hold related
 * collections as JSON text, and Newtonsoft.Json turns that text into typed lists or objects during
 * mapping. Members that are not configured here are copied by matching names.
 */
using System.Collections.Generic;
using AutoMapper;
using Newtonsoft.Json;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Age;
using PelteRia.ViewModels.Cartoon;
using PelteRia.ViewModels.Subject;
using PelteRia.ViewModels.Tag;
using PelteRia.ViewModels.Video;

namespace ZenviZa.Mapper.Profiles
{
    public class CartoonProfile : Profile
    {
        public CartoonProfile()
        {
            // Flattens the related Language to its Name string instead of mapping the whole
            // object.
            CreateMap<Cartoon, CartoonViewModel>().ForMember(dest => dest.Language, opt => opt.MapFrom(src => src.Language.Name));

            // Subjects, Tags and Ages go straight to the deserializer. Rate and Seasons are
            // checked first, so a null value becomes a null member and is never passed to the
            // deserializer.
            CreateMap<Sp_GetCartoonById, ActiveCartoonViewModel>()
                .ForMember(dest => dest.Subjects, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Subjects>>(src.Subjects)))
                .ForMember(dest => dest.Tags, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Tags>>(src.Tags)))
                .ForMember(dest => dest.Ages, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<PelteRia.ViewModels.Cartoon.Age>>(src.Ages)))
                .ForMember(dest => dest.Rate, opt => opt.MapFrom(src => src.Rate == null ? null : JsonConvert.DeserializeObject<Rates>(src.Rate)))
                .ForMember(dest => dest.Seasons, opt => opt.MapFrom(src => src.Seasons == null ? null : JsonConvert.DeserializeObject<List<PelteRia.ViewModels.Cartoon.Season>>(src.Seasons)));
            // Rate is the only member that needs JSON handling here; the rest map by name.
            CreateMap<Sp_GetPagedCartoon, CartoonRelatedViewModel>()
                .ForMember(dest => dest.Rate, opt => opt.MapFrom(src => src.Rate == null ? null : JsonConvert.DeserializeObject<Rates>(src.Rate)));
            // The admin detail uses the singular member names Age, Tag and Subject, and each of
            // them holds a JSON list.
            CreateMap<Sp_GetAdminCartoonById, CartoonViewModel>()
                .ForMember(dest => dest.Age, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<AgeViewModel>>(src.Age)))
                .ForMember(dest => dest.Tag, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Tag>>(src.Tag)))
                .ForMember(dest => dest.Subject, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Subject>>(src.Subject)));
        }
    }
}
