namespace PelteRia.ViewModels.Migration;

public class MigrationHostStatusViewModel
{
    public DateTime CheckedAt { get; set; }
    public bool Reachable { get; set; }
    public bool Cached { get; set; }
    public string Error { get; set; }
    public string PhpVersion { get; set; }
    public string ServerSoftware { get; set; }
    public bool? VideoDirWritable { get; set; }
    public decimal? DiskTotalGb { get; set; }
    public decimal? DiskFreeGb { get; set; }
    public decimal? DiskUsedGb { get; set; }
    public int? VideoFileCount { get; set; }
    public long? VideoFileBytes { get; set; }
}
