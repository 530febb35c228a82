/*
 * Registers AutoMapper maps into TagViewModel, two-way with Tag and one-way from Sp_GetTagByUsed,
 * by matching member names.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Tag;

namespace ZenviZa.Mapper.Profiles
{
    public class TagProfile : Profile
    {
        public TagProfile()
        {
            CreateMap<Tag, TagViewModel>().ReverseMap();
            CreateMap<Sp_GetTagByUsed, TagViewModel>();
        }
    }
}
