namespace PelteRia.ViewModels.Arvan;

public class ArvanVideoQueryViewModel
{
    public string ChannelId { get; set; }
    public string Search { get; set; }
    public string SortBy { get; set; }
    public bool SortDesc { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
