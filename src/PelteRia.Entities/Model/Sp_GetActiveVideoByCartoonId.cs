/*
 * One cartoon and season pair, with ids as strings and its videos packed into one string.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetActiveVideoByCartoonId
{
    public string? CartoonId { get; set; }

    public string CartoonTitle { get; set; } = null!;

    public string? SeasonId { get; set; }

    public string? SeasonName { get; set; }

    public string Videos { get; set; } = null!;
}
