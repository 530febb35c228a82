/*
 * A set of videos packed into one string, plus the count VideoQty.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetPagedVideo
{
    public int VideoQty { get; set; }

    public string Videos { get; set; } = null!;
}
