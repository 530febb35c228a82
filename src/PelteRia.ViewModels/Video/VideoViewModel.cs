/*
 * The full set of fields for managing one video: content, cartoon and season links, publish and
 * upload state, tags and subjects, watermark, hosting status and source. It combines local ids
 * with string ids and URLs that are kept separately from Id.
 */
using PelteRia.Entities.Enums;
using PelteRia.ViewModels.Subject;
using PelteRia.ViewModels.Tag;

namespace PelteRia.ViewModels.Video;

public class VideoViewModel
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Nullable Guid, so a video may have no file id.
    /// </summary>
    public Guid? AcFileId { get; set; }
    public string Image { get; set; }
    public int CartoonId { get; set; }
    public int? SeasonId { get; set; }
    public string SeasonName { get; set; }
    public TimeSpan Duration { get; set; }
    public long VisitCount { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreateDate { get; set; }
    public AccessType AccessType { get; set; }
    public string UploadStatus { get; set; }
    public bool IsPublished { get; set; }
    public string LocalLocation { get; set; }
    public bool IsUploadPending { get; set; }
    /// <summary>
    /// Arrays of the Tag and Subject view models, unlike the lists used in the viewer-facing
    /// classes.
    /// </summary>
    public TagViewModel[] Tags { get; set; }
    public SubjectViewModel[] Subjects { get; set; }
    public string WatermarkId { get; set; }
    public string WatermarkPosition { get; set; }
    public string VideoId { get; set; }
    /// <summary>
    /// Nullable, so a video can have no position in an ordering.
    /// </summary>
    public int? Order { get; set; }
    public string UniqueId { get; set; }
    public string PlayerUrl { get; set; }
    public VideoSource Source { get; set; }
    public bool ArvanAvailable { get; set; }
    public string HostStatus { get; set; }
}
