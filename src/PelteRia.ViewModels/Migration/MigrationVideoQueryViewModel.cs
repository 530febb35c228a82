namespace PelteRia.ViewModels.Migration;

public class MigrationVideoQueryViewModel
{
    public string Search { get; set; }
    public int? CartoonId { get; set; }
    public string Status { get; set; }
    public string SortBy { get; set; }
    public bool SortDesc { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
