using PelteRia.Entities.Enums;
using System;

namespace PelteRia.ViewModels.Video;

/// <summary>
/// One bookmarked video: ids and titles of the video and its cartoon, duration, visit count, cover
/// and access type.
/// </summary>
public class VideoBookmarkViewModel
{
    public string VideoId { get; set; }
    public string VideoTitle { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public TimeSpan Duration { get; set; }
    public long VisitCount { get; set; }
    public string CoverImagePath { get; set; }
    public AccessType AccessType { get; set; }
}
