/*
 * A subject's title and description, with its videos packed into one string and counted in
 * VideoQty.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetPagedVideosBySubjectId
{
    public string? SubjectId { get; set; }

    public string SubjectTitle { get; set; } = null!;

    public string? Description { get; set; }

    public int VideoQty { get; set; }

    public string Videos { get; set; } = null!;
}
