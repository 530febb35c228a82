/*
 * A user's mobile number and name, with no other fields.
 */
namespace PelteRia.ViewModels.User;

public class SatraUserDto
{
    public string Mobile { get; set; }
    public string Name { get; set; }
}
