namespace PelteRia.ViewModels.Watermark;

/// <summary>
/// A watermark's string Id and its title.
/// </summary>
public class WatermarkViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
}
