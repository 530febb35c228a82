/*
 * Registers a two-way AutoMapper map between Language and LanguageViewModel, copying members by
 * matching names.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Language;

namespace ZenviZa.Mapper.Profiles
{
    public class LanguageProfile : Profile
    {
        public LanguageProfile()
        {
            CreateMap<Language, LanguageViewModel>().ReverseMap();
        }
    }
}
