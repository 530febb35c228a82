using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PelteRia.ViewModels.Video;
//اطلاعات این فایل از طریق سایت آپارات دریافت گردیده و در صورت تغییر اطلاعات مورد نیاز است که فایل را بروز کنید
//https://aparat.ir/support/api
public class SaveVideoViewModel
{
    /// <summary>
    /// Property names are the JSON field names; renaming one changes the payload.
    /// </summary>
    public string title { get; set; }
    /// <summary>
    /// Excluded from System.Text.Json output, so description is never serialized.
    /// </summary>
    [JsonIgnore]
    public string description { get; set; }
    public string file_id { get; set; }
    public string profile_id { get; set; }
    public bool parallel_convert { get; set; }
    public string convert_mode { get; set; } = "auto";
    public int thumbnail_time { get; set; }
    public string watermark_id { get; set; }
    public string watermark_area { get; set; }
    public string video_url { get; set; } = "";
    public List<ConvertInfo> convert_info { get; set; }
    /// <summary>
    /// Three separate Option entries, each setting one field; replacing the list drops all three.
    /// </summary>
    public List<Option> options { get; set; } = new()
    {
        new Option{ profile = "MAIN" },
        new Option{ bframe= 1 },
        new Option{ cabac = false },
    };
}

public class ConvertInfo
{
    public int audio_bitrate { get; set; }
    public int video_bitrate { get; set; }
    public string resolution { get; set; }
}
