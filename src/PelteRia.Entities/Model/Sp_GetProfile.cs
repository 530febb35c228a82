/*
 * A user's profile: name, birth date, mobile, Gender enum, remaining days and an optional referrer
 * code.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Sp_GetProfile
{
    public string Name { get; set; } = null!;

    public DateTime? BirthDate { get; set; }

    public string Mobile { get; set; } = null!;

    public Gender Gender { get; set; }

    public int RemainingDays { get; set; }

    public string? ReferrerCode { get; set; }
}
