/*
 * Row of table User. TokenFactoryService puts Mobile into the mobile-phone claim and also uses it
 * as the name claim when Name is null. Gender is stored as a byte column.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class User
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string Mobile { get; set; } = null!;

    public string? Email { get; set; }

    public string? PasswordHash { get; set; }

    public DateTime? BirthDate { get; set; }

    public Gender Gender { get; set; }

    public bool IsActive { get; set; }

    public DateTime? LastVisit { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public string? ReferrerCode { get; set; }

    public int? ReferrerId { get; set; }

    public int? RegisterReminderTime { get; set; }
}
