using Microsoft.AspNetCore.Http;

namespace PelteRia.ViewModels.SlideShow;

public class SlideShowDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
    public int? CartoonId { get; set; }
    public string CartoonName { get; set; }
    public long? VideoId { get; set; }
    public string VideoName { get; set; }
    public string AltText { get; set; }
    public string ButtonText { get; set; }
    public string ImageLargePath { get; set; }
    public string ImageMediumPath { get; set; }
    public string ImageSmallPath { get; set; }
    public IFormFile BigImage { get; set; }
    public IFormFile MediumImage { get; set; }
    public IFormFile SmallImage { get; set; }
    public bool IsActive { get; set; }
    public int? Order { get; set; }
    public DateTime CreateDate { get; set; }
}
