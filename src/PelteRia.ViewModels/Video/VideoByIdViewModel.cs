using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.Video;

/// <summary>
/// One video with numeric ids, active flag, watermark settings, playback URLs and user state. It
/// also declares the int-keyed Tags and Subjects types.
/// </summary>
public class VideoByIdViewModel
{
    public long Id { get; set; }
    public int CartoonId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string CoverImagePath { get; set; }
    public TimeSpan Duration { get; set; }
    public AccessType? AccessType { get; set; }
    public string DownloadUrl { get; set; }
    /// <summary>
    /// Nullable because a video need not belong to a season.
    /// </summary>
    public int? SeasonId { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// A non-nullable long, so with no next video it holds its default value of 0.
    /// </summary>
    public long NextVideoId { get; set; }
    public string WatermarkId { get; set; }
    public string WatermarkPosition { get; set; }
    public string HlsUrl { get; set; }
    public bool IsBookmark { get; set; }
    public decimal UserRate { get; set; }
    public long VisitCount { get; set; }
    public List<Tags> Tags { get; set; }
    public List<Subjects> Subjects { get; set; }

}

/// <summary>
/// Tag with an int Id, unlike the string-keyed Api_Tags.
/// </summary>
public class Tags
{
    public int Id { get; set; }
    public string Name { get; set; }
}
public class Subjects
{
    public int Id { get; set; }
    public string Name { get; set; }
}
