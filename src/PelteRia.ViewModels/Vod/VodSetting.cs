namespace PelteRia.ViewModels.Vod;

/// <summary>
/// API key and base URL for the VOD service.
/// </summary>
public class VodSetting
{
    public string ApiKey { get; set; }
    public string BaseUrl { get; set; }
}
