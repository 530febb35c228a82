namespace PelteRia.ViewModels.Arvan;

public class ArvanSummaryViewModel
{
    public int ChannelCount { get; set; }
    public int VideoCount { get; set; }
    public long TotalSizeBytes { get; set; }
    public double TotalDurationHours { get; set; }
    public DateTime? LastSyncedAt { get; set; }
    public bool SyncInProgress { get; set; }
}
