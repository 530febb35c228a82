namespace PelteRia.ViewModels.Video;

public class CreateVideoParamsViewModel
{
    public long VideoId { get; set; }
    public string FileName { get; set; }
    public string Type { get; set; }
    /// <summary>
    /// The file length, in bytes
    /// </summary>
    public long Length { get; set; }
}
