namespace PelteRia.ViewModels.Vod;

/// <summary>
/// A video's status, its video and player URLs, HLS playlist, MP4 URLs and file info. The
/// snake_case names follow the payload's field names.
/// </summary>
public class VideoResult
{
    public string Status { get; set; }
    public string video_url { get; set; }
    public string player_url { get; set; }
    public string hls_playlist { get; set; }
    public string[] mp4_videos { get; set; }
    public FileInfoResult file_info { get; set; }
}
