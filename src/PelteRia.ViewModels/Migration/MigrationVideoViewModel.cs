namespace PelteRia.ViewModels.Migration;

public class MigrationVideoViewModel
{
    public long VideoDbId { get; set; }
    public string ArvanVideoId { get; set; }
    public string Title { get; set; }
    public int CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string Status { get; set; }
    public List<MigrationAssetViewModel> Assets { get; set; }
}
