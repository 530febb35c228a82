namespace PelteRia.ViewModels.Video;

/// <summary>
/// Video search filters and paging. Title, CartoonId, UserId and IsActive can each be left null.
/// </summary>
public class VideoQueryViewModel
{
    public string Title { get; set; }
    public int? CartoonId { get; set; }
    public int? UserId { get; set; }
    public bool? IsActive { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
