using PelteRia.ViewModels.Rate;

namespace PelteRia.ViewModels.Video;

/// <summary>
/// Full detail for one video as shown to a viewer: playback URLs, the next video, related videos,
/// bookmark and rating state, tags and subjects. It also declares the small NextVideo, Api_Tags and
/// Api_Subjects types, which VideoActiveByCartoonIdViewModel reuses.
/// </summary>
public class VideoActiveByIdViewModel
{
    /// <summary>
    /// Related starts as an empty list, while Tags, Subjects, NextVideo and Rate stay null until
    /// they are set.
    /// </summary>
    public VideoActiveByIdViewModel()
    {
        Related = new();
    }

    public string Id { get; set; }
    public string Title { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string Description { get; set; }
    public string CoverImagePath { get; set; }
    public TimeSpan Duration { get; set; }
    public Entities.Enums.AccessType? AccessType { get; set; }
    public string DownloadUrl { get; set; }
    /// <summary>
    /// Only an id and a title, enough to link to the following video.
    /// </summary>
    public NextVideo NextVideo { get; set; }
    public string HlsUrl { get; set; }
    public bool IsBookmark { get; set; }
    public decimal UserRate { get; set; }
    public long VisitCount { get; set; }
    public List<RelatedVideoViewModel> Related { get; set; }
    public AvgRateViewModel Rate { get; set; }
    public List<Api_Tags> Tags { get; set; }
    public List<Api_Subjects> Subjects { get; set; }

}

public class NextVideo
{
    public string Id { get; set; }
    public string Title { get; set; }
}
/// <summary>
/// Tag with a string Id, unlike the int-keyed Tags class in VideoByIdViewModel.
/// </summary>
public class Api_Tags
{
    public string Id { get; set; }
    public string Name { get; set; }
}
public class Api_Subjects
{
    public string Id { get; set; }
    public string Name { get; set; }
}
