namespace PelteRia.ViewModels.Language;

public class LanguageQueryModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
