/*
 * Row of table VideoAssetMigration, recording one check of one asset type for a string video id.
 * It keeps an Ok flag, an optional path, byte count and note, and the VerifiedAt time.
 */
using System;

namespace PelteRia.Entities.Model;

public class VideoAssetMigration
{
    public int Id { get; set; }

    public string ArvanVideoId { get; set; } = null!;

    public string AssetType { get; set; } = null!;

    public bool Ok { get; set; }

    public string? DestPath { get; set; }

    public long? ActualBytes { get; set; }

    public DateTime VerifiedAt { get; set; }

    public string? Note { get; set; }
}
