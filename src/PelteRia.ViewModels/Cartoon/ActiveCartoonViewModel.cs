using PelteRia.ViewModels.Video;

namespace PelteRia.ViewModels.Cartoon;

public class ActiveCartoonViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string CoverPath { get; set; }
    public string BgImage { get; set; }
    public bool IsMovie { get; set; }
    public string OrigName { get; set; }
    public string Language { get; set; }
    public int TotalEpisode { get; set; }
    public long VisitCount { get; set; }
    public Rates Rate { get; set; }
    public List<Api_Subjects> Subjects { get; set; }
    public List<Api_Tags> Tags { get; set; }
    public List<Age> Ages { get; set; }
    public List<Season> Seasons { get; set; }
    public bool IsBookmark { get; set; }
    public decimal? UserRate { get; set; }
}

public class Age
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class Season
{
    public string Id { get; set; }
    public string Name { get; set; }
}
