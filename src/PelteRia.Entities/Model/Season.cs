/*
 * Groups a cartoon's videos under a caption, with an optional Order and UniqueId and a required
 * owning user.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Season
{
    public int Id { get; set; }

    public string Caption { get; set; } = null!;

    public int CartoonId { get; set; }

    public int UserId { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    /// <summary>
    /// Nullable, so a season can exist with no position value.
    /// </summary>
    public int? Order { get; set; }

    public string? UniqueId { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;

    public virtual User User { get; set; } = null!;

    public virtual ICollection<Video> Video { get; set; } = new HashSet<Video>();
}
