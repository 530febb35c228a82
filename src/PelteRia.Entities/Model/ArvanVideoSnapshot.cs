/*
 * Captures one video's metadata, links and file details at SyncedAt. The channel id and title are
 * stored as plain strings, with no navigation to ArvanChannelSnapshot.
 */
using System;

namespace PelteRia.Entities.Model;

public class ArvanVideoSnapshot
{
    public string Id { get; set; } = null!;

    public string? ChannelId { get; set; }

    public string? ChannelTitle { get; set; }

    public string? Title { get; set; }

    public string? Status { get; set; }

    public bool Available { get; set; }

    public double? DurationSeconds { get; set; }

    public long? SizeBytes { get; set; }

    /// <summary>
    /// Size as text, kept apart from the numeric SizeBytes above.
    /// </summary>
    public string? DirectorySize { get; set; }

    public int? Width { get; set; }

    public int? Height { get; set; }

    public string? VideoUrl { get; set; }

    public string? HlsPlaylist { get; set; }

    public string? ThumbnailUrl { get; set; }

    public string? PlayerUrl { get; set; }

    public int Mp4Count { get; set; }

    /// <summary>
    /// MP4 renditions are kept as one string, and Mp4Count sits beside it as a separate number.
    /// </summary>
    public string? Mp4RenditionsJson { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime SyncedAt { get; set; }
}
