namespace PelteRia.ViewModels.Video;

/// <summary>
/// Videos listed under one tag, with the tag's title and a count. PageSize defaults to 12.
/// </summary>
public class PagedVideosByTagViewModel
{
    public string TagId { get; set; }
    public string TagTitle { get; set; }
    public int VideoQty { get; set; }
    public int? PageSize { get; set; } = 12;
    public List<VideoRelatedViewModel> Videos { get; set; }
}
