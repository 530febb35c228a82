namespace PelteRia.ViewModels.Report;

public class ReportTypeDto
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreateDate { get; set; }
}
