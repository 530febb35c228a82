/*
 * Registers a one-way AutoMapper map from Season entities to SeasonViewModel by matching names.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Season;

namespace ZenviZa.Mapper.Profiles
{
    public class SeasonProfile : Profile
    {
        public SeasonProfile()
        {
            CreateMap<Season, SeasonViewModel>();
        }
    }
}
