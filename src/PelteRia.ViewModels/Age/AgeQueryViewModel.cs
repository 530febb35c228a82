namespace PelteRia.ViewModels.Age;

public class AgeQueryViewModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
