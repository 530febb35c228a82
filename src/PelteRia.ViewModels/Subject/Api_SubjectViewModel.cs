namespace PelteRia.ViewModels.Subject;

public class Api_SubjectViewModel
{
    public string Id { get; set; }
    public string Name { get; set; }
}
