/*
 * Carries one video's display fields: text, cover, duration, access type, and tags and subjects as
 * strings. It also holds playback and download links, visits, rating and the parent cartoon.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Sp_GetActiveVideoById
{
    public long Id { get; set; }

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    public string? CoverImagePath { get; set; }

    public TimeSpan Duration { get; set; }

    public AccessType? AccessType { get; set; }

    /// <summary>
    /// VideoId is a string, separate from the numeric Id.
    /// </summary>
    public string VideoId { get; set; } = null!;

    public string? Tags { get; set; }

    public string? Subjects { get; set; }

    public string? VideoUrl { get; set; }

    public string? PlayerUrl { get; set; }

    public string? HlsUrl { get; set; }

    public long VisitCount { get; set; }

    /// <summary>
    /// The rating is text here, not the decimal stored in RateVideo.
    /// </summary>
    public string? Rate { get; set; }

    public string? DownloadUrl { get; set; }

    public string? UniqueId { get; set; }

    public string CartoonId { get; set; } = null!;

    public string? CartoonTitle { get; set; }
}
