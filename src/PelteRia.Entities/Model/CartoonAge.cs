/*
 * Joins a cartoon to an age row, recording which user added it, when, and an optional ExitDate.
 */
using System;

namespace PelteRia.Entities.Model;

public class CartoonAge
{
    public int Id { get; set; }

    public int CartoonId { get; set; }

    public int AgeId { get; set; }

    /// <summary>
    /// Nullable, matching the optional User navigation below.
    /// </summary>
    public int? UserId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Age Age { get; set; } = null!;

    public virtual Cartoon Cartoon { get; set; } = null!;

    public virtual User? User { get; set; }
}
