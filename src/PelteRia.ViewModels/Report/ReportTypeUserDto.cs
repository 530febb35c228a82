namespace PelteRia.ViewModels.Report;

public class ReportTypeUserDto
{
    public int Id { get; set; }
    public string Title { get; set; }
}
