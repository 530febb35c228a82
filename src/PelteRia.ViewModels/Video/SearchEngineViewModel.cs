/*
 * Search results split into cartoon, video and tag lists. This class has no constructor, so the
 * lists stay null until assigned.
 */
namespace PelteRia.ViewModels.Video;

public class SearchEngineViewModel
{
    public List<CartoonSearchViewModel> Cartoon { get; set; }
    public List<VideoSearchViewModel> Video { get; set; }
    public List<TagSearchViewModel> Tag { get; set; }
}

/// <summary>
/// IsMovie tells a single film apart from other cartoon entries.
/// </summary>
public class CartoonSearchViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string OrigName { get; set; }
    public string CoverImagePath { get; set; }
    public string Description { get; set; }
    public bool IsMovie { get; set; }
}

public class TagSearchViewModel
{
    public string Id { get; set; }
    public string Name { get; set; }
}
