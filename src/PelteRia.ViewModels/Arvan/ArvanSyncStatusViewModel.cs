namespace PelteRia.ViewModels.Arvan;

public class ArvanSyncStatusViewModel
{
    public bool InProgress { get; set; }
    public int ChannelsDone { get; set; }
    public int ChannelsTotal { get; set; }
    public int VideosFetched { get; set; }
    public DateTime? LastSyncedAt { get; set; }
    public string LastError { get; set; }
}
