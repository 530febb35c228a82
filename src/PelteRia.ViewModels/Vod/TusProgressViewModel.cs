namespace PelteRia.ViewModels.Vod;

/// <summary>
/// Progress as a double.
/// </summary>
public class TusProgressViewModel
{
    public double Progress { get; set; }
}
