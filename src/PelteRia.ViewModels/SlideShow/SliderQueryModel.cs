/*
 * Page number and page size for a slideshow listing request.
 */
namespace PelteRia.ViewModels.SlideShow;

public class SliderQueryModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
