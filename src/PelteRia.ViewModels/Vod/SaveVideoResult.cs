namespace PelteRia.ViewModels.Vod;

/// <summary>
/// A single string Id returned after saving a video.
/// </summary>
public class SaveVideoResult
{
    public string Id { get; set; }
}
