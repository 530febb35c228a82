namespace PelteRia.ViewModels.SlideShow;

public class SliderViewModel
{
    public string ImageLargePath { get; set; }
    public string ImageMediumPath { get; set; }
    public string ImageSmallPath { get; set; }
    public string Url { get; set; }
    public string AltText { get; set; }
    public string ButtonText { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string VideoId { get; set; }
    public string VideoTitle { get; set; }
}
