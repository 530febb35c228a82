/*
 * Joins a cartoon to a tag. Unlike CartoonAge and CartoonSubject, it carries UserId without a User
 * navigation.
 */
using System;

namespace PelteRia.Entities.Model;

public class CartoonTag
{
    public int Id { get; set; }

    public int CartoonId { get; set; }

    public int TagId { get; set; }

    public int? UserId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;

    public virtual Tag Tag { get; set; } = null!;
}
