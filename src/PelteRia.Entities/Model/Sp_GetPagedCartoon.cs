/*
 * One cartoon card in a page: cover, string Id, title, movie flag, language, rating text, and
 * episode and season totals.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetPagedCartoon
{
    public string? CoverImagePath { get; set; }

    public string? Id { get; set; }

    public string Title { get; set; } = null!;

    public bool IsMovie { get; set; }

    public string Language { get; set; } = null!;

    public string? Rate { get; set; }

    public int TotalEpisode { get; set; }

    public int TotalSeason { get; set; }

    public string? OrigName { get; set; }
}
