/*
 * Row of table Producer. UserId may be null, while CreateDate is a required column.
 */
using System;

namespace PelteRia.Entities.Model;

public class Producer
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int? UserId { get; set; }

    public DateTime CreateDate { get; set; }
}
