/*
 * Links a user to a cartoon they bookmarked, with a creation time and an optional ExitDate.
 */
using System;

namespace PelteRia.Entities.Model;

public class BookmarkCartoon
{
    public long Id { get; set; }

    public int UserId { get; set; }

    public int CartoonId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;
}
