namespace PelteRia.ViewModels.Tag;

public class TagViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
