using PelteRia.ViewModels.Watermark;

namespace PelteRia.Services.Interfaces;

public interface IVodService
{
    string CreateChannel(int cartoonId);

    List<WatermarkViewModel> AddWaterMark(string channelId);
}
