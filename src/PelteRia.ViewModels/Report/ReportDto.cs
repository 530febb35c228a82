namespace PelteRia.ViewModels.Report;

public class ReportDto
{
    public int Id { get; set; }
    public string ReportTypeName { get; set; }
    public string VideoTitle { get; set; }
    public string VideoUrl { get; set; }
    public string Description { get; set; }
    public string Mobile { get; set; }
    public bool IsSeen { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? ReviewDate { get; set; }
    public int? ReviewerUserId { get; set; }
    public string ReviewerDisplayName { get; set; }
    public string ReviewDescription { get; set; }
}
