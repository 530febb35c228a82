/*
 * Keyless row type for a stored procedure result, holding a string Id and a Name.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetSubjectByActiveVideo
{
    public string Id { get; set; } = null!;

    public string Name { get; set; } = null!;
}
