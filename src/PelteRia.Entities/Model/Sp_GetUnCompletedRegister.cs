/*
 * A mobile and name pair, both nullable.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetUnCompletedRegister
{
    public string? Mobile { get; set; }

    public string? Name { get; set; }
}
