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
            CreateMap<Cartoon, CartoonViewModel>().ForMember(dest => dest.Language, opt => opt.MapFrom(src => src.Language.Name));

            CreateMap<Sp_GetCartoonById, ActiveCartoonViewModel>()
                .ForMember(dest => dest.Subjects, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Subjects>>(src.JsonSubjects)))
                .ForMember(dest => dest.Tags, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Tags>>(src.JsonTags)))
                .ForMember(dest => dest.Ages, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<PelteRia.ViewModels.Cartoon.Age>>(src.JsonAges)))
                .ForMember(dest => dest.Rate, opt => opt.MapFrom(src => src.JsonRates == null ? null : JsonConvert.DeserializeObject<Rates>(src.JsonRates)))
                .ForMember(dest => dest.Seasons, opt => opt.MapFrom(src => src.JsonSeasons == null ? null : JsonConvert.DeserializeObject<List<PelteRia.ViewModels.Cartoon.Season>>(src.JsonSeasons)));
            CreateMap<Sp_GetPagedCartoon, CartoonRelatedViewModel>()
                .ForMember(dest => dest.Rate, opt => opt.MapFrom(src => src.JsonRates == null ? null : JsonConvert.DeserializeObject<Rates>(src.JsonRates)));
            CreateMap<Sp_GetAdminCartoonById, CartoonViewModel>()
                .ForMember(dest => dest.Age, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<AgeViewModel>>(src.JsonAges)))
                .ForMember(dest => dest.Tag, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Tag>>(src.JsonTags)))
                .ForMember(dest => dest.Subject, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Subject>>(src.JsonSubjects)));
        }
    }
}
