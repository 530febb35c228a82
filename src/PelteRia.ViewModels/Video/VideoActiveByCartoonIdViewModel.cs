/*
 * A cartoon, optionally narrowed to one season, with its videos. Each video entry carries playback
 * URLs, bookmark state, the user's rating, the average rating from AvgRateViewModel, and tags and
 * subjects using the string-id Api_Tags and Api_Subjects types.
 */
using PelteRia.ViewModels.Rate;

namespace PelteRia.ViewModels.Video;

public class VideoActiveByCartoonIdViewModel
{
    /// <summary>
    /// The list starts empty, so a cartoon with no videos serializes as an empty list rather than
    /// null.
    /// </summary>
    public VideoActiveByCartoonIdViewModel()
    {
        Videos = new List<VideoByCartoonViewModel>();
    }

    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string SeasonId { get; set; }
    public string SeasonName { get; set; }
    public List<VideoByCartoonViewModel> Videos { get; set; }
}

public class VideoByCartoonViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string Description { get; set; }
    public string CoverImagePath { get; set; }
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Nullable, so a video may have no access type at all.
    /// </summary>
    public Entities.Enums.AccessType? AccessType { get; set; }
    public string DownloadUrl { get; set; }
    public string HlsUrl { get; set; }
    public bool IsBookmark { get; set; }
    /// <summary>
    /// This user's own rating, kept separate from the averaged Rate below.
    /// </summary>
    public decimal UserRate { get; set; }
    public long VisitCount { get; set; }
    public AvgRateViewModel Rate { get; set; }
    public List<Api_Tags> Tags { get; set; }
    public List<Api_Subjects> Subjects { get; set; }

}
