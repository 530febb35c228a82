namespace PelteRia.ViewModels.Cartoon;

public class NewestCartoonViewModel : CartoonRelatedViewModel
{
    public string Description { get; set; }
    public long VisitCount { get; set; }
}
