/*
 * Presents one cartoon with episode total, language name, and subjects, tags, ages and seasons as
 * strings. It also carries rating, visits, IsBookmark and UserRate.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetCartoonById
{
    /// <summary>
    /// Id is a string here, unlike Cartoon's int key.
    /// </summary>
    public string Id { get; set; } = null!;

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    public string? CoverPath { get; set; }

    public int TotalEpisode { get; set; }

    public string Language { get; set; } = null!;

    public string? Subjects { get; set; }

    public string? Tags { get; set; }

    public string? Rate { get; set; }

    public long VisitCount { get; set; }

    public string? Ages { get; set; }

    public string? Seasons { get; set; }

    public bool IsBookmark { get; set; }

    public decimal? UserRate { get; set; }

    public string? BgImage { get; set; }

    public bool IsMovie { get; set; }

    public string? OrigName { get; set; }
}
