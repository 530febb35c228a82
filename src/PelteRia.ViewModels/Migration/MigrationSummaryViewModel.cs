namespace PelteRia.ViewModels.Migration;

public class MigrationSummaryViewModel
{
    public int TotalVideosEligible { get; set; }
    public int VideosComplete { get; set; }
    public int VideosPartial { get; set; }
    public int VideosNotStarted { get; set; }
    public DateTime? LastVerifiedAt { get; set; }
}
