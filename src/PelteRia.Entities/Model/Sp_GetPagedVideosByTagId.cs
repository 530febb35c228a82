/*
 * Like the subject version, but for a tag and without a description.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetPagedVideosByTagId
{
    public string? TagId { get; set; }

    public string TagTitle { get; set; } = null!;

    public int VideoQty { get; set; }

    public string Videos { get; set; } = null!;
}
