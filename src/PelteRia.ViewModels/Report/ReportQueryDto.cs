namespace PelteRia.ViewModels.Report;

public class ReportQueryDto
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
