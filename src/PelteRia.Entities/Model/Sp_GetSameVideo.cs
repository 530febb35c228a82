/*
 * One video card with its parent cartoon, cover, subscription flag, access type, duration and
 * visits.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Sp_GetSameVideo
{
    public string Id { get; set; } = null!;

    public string Title { get; set; } = null!;

    public string CartoonId { get; set; } = null!;

    public string CartoonTitle { get; set; } = null!;

    public string? Description { get; set; }

    public string? CoverImagePath { get; set; }

    public bool HasSubscription { get; set; }

    /// <summary>
    /// Non-nullable here, whereas Sp_GetActiveVideoById allows a null AccessType.
    /// </summary>
    public AccessType AccessType { get; set; }

    public TimeSpan Duration { get; set; }

    public long VisitCount { get; set; }
}
