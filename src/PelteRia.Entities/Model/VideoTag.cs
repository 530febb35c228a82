/*
 * Row of table VideoTag, linking one Video, by its long id, to one Tag.
 */
namespace PelteRia.Entities.Model;

public class VideoTag
{
    public int Id { get; set; }

    public long VideoId { get; set; }

    public int TagId { get; set; }

    public virtual Video Video { get; set; } = null!;

    public virtual Tag Tag { get; set; } = null!;
}
