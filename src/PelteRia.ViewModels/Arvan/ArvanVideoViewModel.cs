namespace PelteRia.ViewModels.Arvan;

public class ArvanVideoViewModel
{
    public string Id { get; set; }
    public string ChannelId { get; set; }
    public string ChannelTitle { get; set; }
    public string Title { get; set; }
    public string Status { get; set; }
    public bool Available { get; set; }
    public double? DurationSeconds { get; set; }
    public long? SizeBytes { get; set; }
    public string DirectorySize { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public string VideoUrl { get; set; }
    public string HlsPlaylist { get; set; }
    public string ThumbnailUrl { get; set; }
    public string PlayerUrl { get; set; }
    public int Mp4Count { get; set; }
    public List<ArvanMp4RenditionViewModel> Mp4Renditions { get; set; }
    public DateTime? CreatedAt { get; set; }
}
