/*
 * Registers a two-way AutoMapper map between Producer and ProducerViewModel, copying members by
 * matching names.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Producer;

namespace ZenviZa.Mapper.Profiles
{
    public class ProducerProfile : Profile
    {
        public ProducerProfile()
        {
            CreateMap<Producer, ProducerViewModel>().ReverseMap();
        }
    }
}
