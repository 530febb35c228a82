/*
 * Pairs a tag's int Id with its Name.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetTagByUsed
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;
}
