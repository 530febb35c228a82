namespace PelteRia.ViewModels.Vod;

/// <summary>
/// A channel, an upload length and an upload metadata string used when creating a file.
/// </summary>
public class CreateFileParamViewModel
{
    public string Channel { get; set; }
    public long UploadLength { get; set; }
    public string UploadMetadata { get; set; }
}
