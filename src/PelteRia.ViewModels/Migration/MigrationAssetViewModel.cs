namespace PelteRia.ViewModels.Migration;

public class MigrationAssetViewModel
{
    public string AssetType { get; set; }
    public bool Present { get; set; }
    public bool Ok { get; set; }
    public string Url { get; set; }
    public long? ActualBytes { get; set; }
    public DateTime? VerifiedAt { get; set; }
    public string Note { get; set; }
}
