namespace PelteRia.ViewModels.Migration;

public class HostAvailabilityViewModel
{
    public string Status { get; set; }
    public string HlsUrl { get; set; }
    public string DownloadUrl { get; set; }
}
