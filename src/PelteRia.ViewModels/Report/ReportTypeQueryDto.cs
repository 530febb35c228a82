namespace PelteRia.ViewModels.Report;

public class ReportTypeQueryDto
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
