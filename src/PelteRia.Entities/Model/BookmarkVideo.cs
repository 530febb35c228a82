/*
 * Same shape as BookmarkCartoon, but ties a user to a video through a long VideoId.
 */
using System;

namespace PelteRia.Entities.Model;

public class BookmarkVideo
{
    public long Id { get; set; }

    public int UserId { get; set; }

    public long VideoId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Video Video { get; set; } = null!;
}
