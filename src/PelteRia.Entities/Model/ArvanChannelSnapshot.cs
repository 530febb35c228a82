/*
 * Holds one channel's title, video count and total byte size as captured at SyncedAt.
 */
using System;

namespace PelteRia.Entities.Model;

public class ArvanChannelSnapshot
{
    public string Id { get; set; } = null!;

    public string? Title { get; set; }

    public int VideoCount { get; set; }

    public long TotalSizeBytes { get; set; }

    public DateTime SyncedAt { get; set; }
}
