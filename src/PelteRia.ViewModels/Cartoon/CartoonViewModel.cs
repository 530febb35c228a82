using PelteRia.ViewModels.Age;
using PelteRia.ViewModels.Subject;
using PelteRia.ViewModels.Tag;

namespace PelteRia.ViewModels.Cartoon;

public class CartoonViewModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string UniqueId { get; set; }
    public bool IsActive { get; set; }
    public short LanguageId { get; set; }
    public string Language { get; set; }
    public int ProducerId { get; set; }
    public DateTime ReleaseDate { get; set; }
    public TimeSpan? AvgEpisodeTime { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }
    public string BgImage { get; set; }
    public string CoverImagePath { get; set; }
    public bool? IsMovie { get; set; }
    public string OrigName { get; set; }
    public DateTime CreateDate { get; set; }
    public int VideoQty { get; set; }
    public int SeasonQty { get; set; }
    public List<AgeViewModel> Age { get; set; }
    public List<SubjectViewModel> Subject { get; set; }
    public List<TagViewModel> Tag { get; set; }
    public bool IsWaterMark { get; set; }
    public string DefaultWatermark { get; set; }
    public string WatermarkPosition { get; set; }
}
