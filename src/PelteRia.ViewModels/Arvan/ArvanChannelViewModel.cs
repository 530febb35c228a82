namespace PelteRia.ViewModels.Arvan;

public class ArvanChannelViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public int VideoCount { get; set; }
    public long TotalSizeBytes { get; set; }
}
