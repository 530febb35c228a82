/*
 * Row of table WaterMark, tied to one Cartoon. DefaultPosition and DeleteDate are nullable, and
 * IsDefault is a plain flag.
 */
using System;

namespace PelteRia.Entities.Model;

public class WaterMark
{
    public int Id { get; set; }

    public int CartoonId { get; set; }

    public string UniqueId { get; set; } = null!;

    public string Name { get; set; } = null!;

    public bool IsDefault { get; set; }

    public string? DefaultPosition { get; set; }

    public DateTime? DeleteDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;
}
