/*
 * Records when syncing last happened and the last error text, if any.
 */
using System;

namespace PelteRia.Entities.Model;

public class ArvanSyncState
{
    public int Id { get; set; }

    public DateTime? LastSyncedAt { get; set; }

    public string? LastError { get; set; }

    public DateTime UpdatedAt { get; set; }
}
