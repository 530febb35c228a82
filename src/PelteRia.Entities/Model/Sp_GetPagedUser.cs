/*
 * One paged user row: name, mobile, creation date, current plan, birth and expiry dates, and
 * unassigned plans as text.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Sp_GetPagedUser
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string Mobile { get; set; } = null!;

    public DateTime CreateDate { get; set; }

    public string CurrentPlan { get; set; } = null!;

    /// <summary>
    /// A raw byte, not the Gender enum used in Sp_GetProfile.
    /// </summary>
    public byte Gender { get; set; }

    public DateTime? BirthDate { get; set; }

    public DateTime? ExpireDate { get; set; }

    public string? UnAssignedPlans { get; set; }
}
