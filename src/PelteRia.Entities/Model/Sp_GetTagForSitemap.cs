/*
 * A tag's UniqueId and name, with a LastMod timestamp.
 */
using System;

namespace PelteRia.Entities.Model;

public class Sp_GetTagForSitemap
{
    public string UniqueId { get; set; } = null!;

    public string Name { get; set; } = null!;

    public DateTime LastMod { get; set; }
}
