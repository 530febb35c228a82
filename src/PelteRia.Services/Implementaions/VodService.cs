/*
 * Calls the video service over the vodservice client, whose base address and Authorization header
 * come from SiteSettings. CreateChannel posts a channel titled with the cartoon id and returns the
 * new channel's id. AddWaterMark uploads each file in the configured folder to a channel, one
 * multipart request per file, titled with the file name without its extension. Both methods block
 * on their HTTP calls and throw on any non-success status.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Vod;
using PelteRia.ViewModels.Watermark;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;

namespace PelteRia.Services.Implementaions
{
    public class VodService : IVodService
    {
        private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
        private readonly HttpClient _httpClient;
        private readonly IWebHostEnvironment _env;

        public VodService(IOptionsSnapshot<SiteSettings> siteSetting, IHttpClientFactory httpClientFactory, IWebHostEnvironment env)
        {
            _env = env;
            _siteSetting = siteSetting;
            _httpClient = httpClientFactory.CreateClient("vodservice");
        }

        public string CreateChannel(int cartoonId)
        {
            var response = _httpClient.PostAsJsonAsync("vod/2.0/channels", new { title = cartoonId.ToString() }).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadFromJsonAsync<VodResult<ChannelApiResult>>().Result.Data.Id;
        }

        public List<WatermarkViewModel> AddWaterMark(string channelId)
        {
            var watermarks = new List<WatermarkViewModel>();
            // The folder is relative to ContentRootPath. An empty folder gives an empty list, and
            // Directory.GetFiles throws if the folder is missing.
            foreach (var path in Directory.GetFiles(Path.Combine(_env.ContentRootPath, _siteSetting.Value.VideoSetting.WatermarkPath)))
            {
                using var content = new MultipartFormDataContent
                {
                    { new StringContent(Path.GetFileNameWithoutExtension(path)), "title" },
                    { new ByteArrayContent(File.ReadAllBytes(path)), "watermark", Path.GetFileName(path) }
                };
                var response = _httpClient.PostAsync($"vod/2.0/channels/{channelId}/watermarks", content).Result;
                // A failed upload throws here, so watermarks uploaded earlier in the loop are not
                // returned.
                response.EnsureSuccessStatusCode();
                watermarks.Add(response.Content.ReadFromJsonAsync<WatermarkResponseViewModel>().Result.Data);
            }
            return watermarks;
        }
    }
}
