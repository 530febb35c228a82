/*
 * Row of table UserRole, joining users to roles. TokenFactoryService reads these rows to add role
 * claims.
 */
using System;

namespace PelteRia.Entities.Model;

public class UserRole
{
    public int Id { get; set; }

    public int UserId { get; set; }

    public int RoleId { get; set; }

    public DateTime CreateDate { get; set; }

    public virtual User User { get; set; } = null!;

    public virtual Role Role { get; set; } = null!;
}
