using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.Video;

/// <summary>
/// One video in a list: ids and titles, cover, duration and access type. VisitCount is an int here,
/// while the other video views use long.
/// </summary>
public class VideoRelatedViewModel
{
    public string VideoId { get; set; }
    public string VideoTitle { get; set; }
    public string CoverImagePath { get; set; }
    public int VisitCount { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public TimeSpan Duration { get; set; }
    public AccessType AccessType { get; set; }
}
