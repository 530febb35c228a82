/*
 * Search results grouped into cartoon, video and tag lists. The constructor creates all three
 * lists empty, so callers can add to them without null checks.
 */
namespace PelteRia.ViewModels.Video;
public class FilteredViewModel
{
    public FilteredViewModel()
    {
        Cartoon = new();
        Video = new();
        Tag = new();
    }

    public List<CartoonSearchViewModel> Cartoon { get; set; }
    public List<VideoSearchViewModel> Video { get; set; }
    public List<TagSearchViewModel> Tag { get; set; }
}
