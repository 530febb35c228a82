namespace PelteRia.ViewModels.Video;

/// <summary>
/// Videos listed under one subject, with the subject's title, description and a count. PageSize
/// defaults to 12.
/// </summary>
public class PagedVideosBySubjectViewModel
{
    public string SubjectId { get; set; }
    public string SubjectTitle { get; set; }
    public string Description { get; set; }
    public int VideoQty { get; set; }
    public int? PageSize { get; set; } = 12;
    public List<VideoRelatedViewModel> Videos { get; set; }
}
