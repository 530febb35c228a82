namespace PelteRia.ViewModels.Report;

public class ReportUserDto
{
    public int ReportTypeId { get; set; }
    public string VideoId { get; set; }
    public string Description { get; set; }
    public int UserId { get; set; }
}
