/*
 * Defines a plan's price, optional OffPrice, duration in days and active, visible and featured
 * flags. It also lists the user plans and payment inits that use it.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Plan
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    public int DurationByDay { get; set; }

    public int Price { get; set; }

    public bool IsFree { get; set; }

    public bool IsActive { get; set; }

    public bool IsVisible { get; set; }

    public int? OffPrice { get; set; }

    public int UserId { get; set; }

    public bool? IsFeatured { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    /// <summary>
    /// Starts null on a new Plan because it has no initializer, unlike PaymentInit below.
    /// </summary>
    public virtual ICollection<UserPlan> UserPlan { get; set; }

    public virtual ICollection<PaymentInit> PaymentInit { get; set; } = new HashSet<PaymentInit>();
}
