/*
 * Title, cartoon title, language name and publish date of a video.
 */
namespace PelteRia.ViewModels.Video;

public class SatraVideoDto
{
    public string Title { get; set; }
    public string CartoonTitle { get; set; }
    public string LanguageName { get; set; }
    public DateTime PublishDate { get; set; }
}
