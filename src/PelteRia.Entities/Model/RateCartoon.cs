/*
 * Stores one user's decimal rating of a cartoon, with a creation time and an optional ExitDate.
 */
using System;

namespace PelteRia.Entities.Model;

public class RateCartoon
{
    public long Id { get; set; }

    public int UserId { get; set; }

    public int CartoonId { get; set; }

    public decimal Rate { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;
}
