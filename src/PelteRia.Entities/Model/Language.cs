/*
 * Names a language by a short Id, matching Cartoon.LanguageId, and lists the cartoons that
 * reference it.
 */
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Language
{
    public short Id { get; set; }

    public string Name { get; set; } = null!;

    public virtual ICollection<Cartoon> Cartoon { get; set; } = new HashSet<Cartoon>();
}
