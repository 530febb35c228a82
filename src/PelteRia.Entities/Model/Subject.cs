/*
 * Defines a subject with title, name, description, image, Order and UniqueId. It links to cartoons
 * and videos through CartoonSubject and VideoSubject rows.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Subject
{
    public int Id { get; set; }

    public string Title { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? ImagePath { get; set; }

    public bool IsActive { get; set; }

    public int? UserId { get; set; }

    /// <summary>
    /// A required int, unlike Season's nullable Order.
    /// </summary>
    public int Order { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExitDate { get; set; }

    /// <summary>
    /// Required here, but optional on Tag and Season.
    /// </summary>
    public string UniqueId { get; set; } = null!;

    public virtual User? User { get; set; }

    public virtual ICollection<CartoonSubject> CartoonSubject { get; set; } = new HashSet<CartoonSubject>();

    public virtual ICollection<VideoSubject> VideoSubject { get; set; } = new HashSet<VideoSubject>();
}
