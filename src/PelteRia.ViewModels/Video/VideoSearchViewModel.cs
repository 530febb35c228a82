namespace PelteRia.ViewModels.Video;

public class VideoSearchViewModel
{
}
