/*
 * Joins a cartoon to a subject with the same fields as CartoonAge: optional adding user, creation
 * time and optional ExitDate.
 */
using System;

namespace PelteRia.Entities.Model;

public class CartoonSubject
{
    public int Id { get; set; }

    public int CartoonId { get; set; }

    public int SubjectId { get; set; }

    public int? UserId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;

    public virtual Subject Subject { get; set; } = null!;

    public virtual User? User { get; set; }
}
