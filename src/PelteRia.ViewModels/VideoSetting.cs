namespace PelteRia.ViewModels;

public class VideoSetting
{
    /// <summary>
    /// Defaults to false, so the watermark flag is off unless configured.
    /// </summary>
    public bool IsWaterMark { get; set; }
    /// <summary>
    /// Used to add a watermark to the video
    /// For more information, visit the following link:
    ///https://aparat.ir/support/api/vod#section-7
    /// </summary>
    public string watermark_id { get; set; }
    public bool parallel_convert { get; set; }
    /// <summary>
    /// A single watermark is available:
    /// bottom_left
    /// bottom_right
    /// top_left
    /// top_right
    /// middle_right
    /// middle_left
    /// </summary>
    public string watermark_area { get; set; }
    /// <summary>
    /// Separate from watermark_id; both are plain strings with no default.
    /// </summary>
    public string WatermarkPath { get; set; }
}
