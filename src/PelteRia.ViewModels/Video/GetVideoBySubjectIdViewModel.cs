namespace PelteRia.ViewModels.Video;

public class GetVideoBySubjectIdViewModel
{
}
