/*
 * One video's settings: cartoon and optional season, text, cover, duration, access type, active
 * flag, tags, subjects and watermark choice.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Sp_GetVideoById
{
    public long Id { get; set; }

    /// <summary>
    /// An int here, but a string in Sp_GetActiveVideoById.
    /// </summary>
    public int CartoonId { get; set; }

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    public string? CoverImagePath { get; set; }

    public TimeSpan Duration { get; set; }

    public AccessType? AccessType { get; set; }

    public string VideoId { get; set; } = null!;

    public int? SeasonId { get; set; }

    public bool IsActive { get; set; }

    public string? Tags { get; set; }

    public string? Subjects { get; set; }

    public string? WatermarkId { get; set; }

    public string? WatermarkPosition { get; set; }
}
