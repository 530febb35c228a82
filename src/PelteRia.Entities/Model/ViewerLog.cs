/*
 * Row of table ViewerLog, recording a user id and a cartoon with a creation time.
 */
using System;

namespace PelteRia.Entities.Model;

public class ViewerLog
{
    public long Id { get; set; }

    public int CartoonId { get; set; }

    public int UserId { get; set; }

    public DateTime CreateDate { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;
}
