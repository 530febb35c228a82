/*
 * Row of table VideoSubject, linking one Video, by its long id, to one Subject.
 */
namespace PelteRia.Entities.Model;

public class VideoSubject
{
    public int Id { get; set; }

    public long VideoId { get; set; }

    public int SubjectId { get; set; }

    public virtual Video Video { get; set; } = null!;

    public virtual Subject Subject { get; set; } = null!;
}
