/*
 * Row of table ReportType with a Title, an optional Description and an IsActive flag.
 */
using System;

namespace PelteRia.Entities.Model;

public class ReportType
{
    public int Id { get; set; }

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreateDate { get; set; }
}
