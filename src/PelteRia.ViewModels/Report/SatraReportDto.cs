namespace PelteRia.ViewModels.Report;

public class SatraReportDto
{
    public string VideoTitle { get; set; }
    public string Description { get; set; }
    public DateTime CreateDate { get; set; }
}
