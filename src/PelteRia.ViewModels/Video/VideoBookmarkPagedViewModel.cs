/*
 * A list of bookmarked videos with a VideoQty count. PageSize defaults to 10.
 */
namespace PelteRia.ViewModels.Video;

using System.Collections.Generic;

public class VideoBookmarkPagedViewModel
{
    public int VideoQty { get; set; }
    public int? PageSize { get; set; } = 10;
    public List<VideoBookmarkViewModel> VideoBookmarks { get; set; }
}
