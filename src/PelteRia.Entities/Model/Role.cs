/*
 * Row of table Role. TokenFactoryService turns each linked Name into a role claim.
 */
namespace PelteRia.Entities.Model;

public class Role
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Caption { get; set; }
}
