/*
 * Gathers a cartoon's fields with its producer name and watermark settings. Its ages, tags and
 * subjects are each joined into one string.
 */
using System;

namespace PelteRia.Entities.Model;

public class Sp_GetAdminCartoonById
{
    public int Id { get; set; }

    public string Title { get; set; } = null!;

    public bool IsActive { get; set; }

    public string? Description { get; set; }

    public string? Image { get; set; }

    public int ProducerId { get; set; }

    public string? ProducerName { get; set; }

    public short LanguageId { get; set; }

    public DateTime ReleaseDate { get; set; }

    public TimeSpan? AvgEpisodeTime { get; set; }

    /// <summary>
    /// IsWaterMark is required, while the default watermark and its position may be null.
    /// </summary>
    public bool IsWaterMark { get; set; }

    public string? DefaultWatermark { get; set; }

    public string? WatermarkPosition { get; set; }

    public string? Age { get; set; }

    public string? Tag { get; set; }

    public string? Subject { get; set; }

    public bool? IsMovie { get; set; }

    public string? OrigName { get; set; }
}
