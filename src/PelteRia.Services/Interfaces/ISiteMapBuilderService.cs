namespace PelteRia.Services.Interfaces;

/// <summary>
/// One site map builder per section: cartoon, video, main and tag.
/// </summary>
public interface ISiteMapBuilderService
{
    void CartoonBuilder();

    void VideoBuilder();

    void MainBuilder();

    void TagBuilder();
}
