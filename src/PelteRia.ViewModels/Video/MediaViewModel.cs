namespace PelteRia.ViewModels.Video;

/// <summary>
/// Id, title and cover image path for one media item.
/// </summary>
public class MediaViewModel
{
   public string Id { get; set; }
   public string Title { get; set; }
   public string CoverImagePath { get; set; }
}
