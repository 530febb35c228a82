namespace PelteRia.ViewModels.Cartoon;

public class CartoonQueryViewModel
{
    public string Title { get; set; }
    public string SubjectId { get; set; }
    public string AgeId { get; set; }
    public bool? IsMovie { get; set; }
    public short? LanguageId { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
