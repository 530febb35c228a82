namespace PelteRia.ViewModels.Cartoon;

public class CartoonRelatedViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string CoverImagePath { get; set; }
    public bool IsMovie { get; set; }
    public string Language { get; set; }
    public string OrigName { get; set; }
    public Rates Rate { get; set; }
    public int TotalEpisode { get; set; }
    public int TotalSeason { get; set; }
}
