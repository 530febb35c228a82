namespace PelteRia.ViewModels.Watermark;

/// <summary>
/// A message together with one watermark as the Data payload.
/// </summary>
public class WatermarkResponseViewModel
{
    public string Message { get; set; }
    public WatermarkViewModel Data { get; set; }
}
