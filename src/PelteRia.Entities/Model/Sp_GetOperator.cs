/*
 * Pairs an int Id with a required Name.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetOperator
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;
}
