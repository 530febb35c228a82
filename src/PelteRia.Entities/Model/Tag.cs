/*
 * Names a tag and links it to cartoons and videos through CartoonTag and VideoTag. UserId and
 * UniqueId are optional, and both collections start empty.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Tag
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int? UserId { get; set; }

    public string? UniqueId { get; set; }

    public DateTime CreateDate { get; set; }

    public virtual ICollection<CartoonTag> CartoonTag { get; set; } = new HashSet<CartoonTag>();

    public virtual ICollection<VideoTag> VideoTag { get; set; } = new HashSet<VideoTag>();
}
