namespace PelteRia.ViewModels.Language;

public class LanguageViewModel
{
    public short Id { get; set; }
    public string Name { get; set; }
}
