/*
 * Maps stored-procedure result rows (the Sp_ types) and the Video entity to view models, all set
 * up in this profile's constructor. Members not configured here are mapped by AutoMapper's
 * name-matching convention. Several source members are JSON text columns, which are deserialized
 * with Json.NET into typed lists, arrays or objects while the map runs. The JSON shape in each
 * column must therefore fit the target type given for it.
 */
using AutoMapper;
using Newtonsoft.Json;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Rate;
using PelteRia.ViewModels.Subject;
using PelteRia.ViewModels.Tag;
using PelteRia.ViewModels.Video;
using System.Collections.Generic;

namespace ZenviZa.Mapper.Profiles
{
    public class VideoProfile : Profile
    {
        public VideoProfile()
        {
            #region Get Video By ID

            // Tags and Subjects hold JSON arrays, which become typed arrays for the view model.
            CreateMap<Sp_GetVideoById, VideoViewModel>()
                .ForMember(dest => dest.Tags, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<TagViewModel[]>(src.Tags)))
                .ForMember(dest => dest.Subjects, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<SubjectViewModel[]>(src.Subjects)));

            // SeasonName is null when the video has no Season, so a missing season gives no
            // dereference.
            CreateMap<Video, VideoViewModel>()
                .ForMember(dest => dest.SeasonName, opt => opt.MapFrom(src => src.Season != null ? src.Season.Caption : null));
            #endregion
            #region Get Video By Subject Id
            CreateMap<Sp_GetVideoBySubjectId, GetVideoBySubjectIdViewModel>();
            #endregion

            #region Video By Id

            // Sp_GetVideoById is mapped a second time, to another view model with other element
            // types. The same Tags and Subjects JSON must fit both shapes.
            CreateMap<Sp_GetVideoById, VideoByIdViewModel>()
            .ForMember(dest => dest.Tags, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Tags>>(src.Tags)))
            .ForMember(dest => dest.Subjects, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Subjects>>(src.Subjects)));

            #endregion
            #region GetActiveVideoById

            CreateMap<Sp_GetActiveVideoById, VideoActiveByIdViewModel>()
            .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.UniqueId))
            .ForMember(dest => dest.Tags, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Tags>>(src.Tags)))
            .ForMember(dest => dest.Subjects, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<Api_Subjects>>(src.Subjects)))
            .ForMember(dest => dest.Rate, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<AvgRateViewModel>(src.Rate)));
            #endregion

            #region Get Same Video

            // Convention-only map: renaming a member on either side leaves that member unmapped.
            CreateMap<Sp_GetSameVideo, RelatedVideoViewModel>();

            #endregion

            #region GetActive VideoBy CartoonId

            CreateMap<Sp_GetActiveVideoByCartoonId, VideoActiveByCartoonIdViewModel>()
            .ForMember(dest => dest.Videos, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<VideoByCartoonViewModel>>(src.Videos)));
            #endregion

            #region Get Paged VideosBySubjectId
            CreateMap<Sp_GetPagedVideosBySubjectId, PagedVideosBySubjectViewModel>()
            .ForMember(dest => dest.Videos, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<VideoRelatedViewModel>>(src.Videos)));
            #endregion

            #region Get Paged VideosByTagId
            CreateMap<Sp_GetPagedVideosByTagId, PagedVideosByTagViewModel>()
            .ForMember(dest => dest.Videos, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<VideoRelatedViewModel>>(src.Videos)));
            #endregion

            #region GetPagedVideo

            CreateMap<Sp_GetPagedVideo, PagedVideoViewModel>()
            .ForMember(dest => dest.Videos, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<VideoRelatedViewModel>>(src.Videos)));
            #endregion
            #region SearchEngine

            // Cartoon, Video and Tag are three separate JSON columns, each deserialized into its
            // own result list.
            CreateMap<Sp_SearchEngine, SearchEngineViewModel>()
            .ForMember(dest => dest.Cartoon, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<CartoonSearchViewModel>>(src.Cartoon)))
            .ForMember(dest => dest.Video, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<VideoSearchViewModel>>(src.Video)))
            .ForMember(dest => dest.Tag, opt => opt.MapFrom(src => JsonConvert.DeserializeObject<List<TagSearchViewModel>>(src.Tag)));
            #endregion
        }

    }
}
