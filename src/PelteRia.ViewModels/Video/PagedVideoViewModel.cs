namespace PelteRia.ViewModels.Video;

/// <summary>
/// A list of videos with a VideoQty count. PageSize defaults to 12.
/// </summary>
public class PagedVideoViewModel
{
    public int VideoQty { get; set; }
    public int? PageSize { get; set; } = 12;
    public List<VideoRelatedViewModel> Videos { get; set; }
}
