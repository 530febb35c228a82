namespace PelteRia.ViewModels.Migration;

public class MigrationCartoonViewModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public int VideoCount { get; set; }
}
