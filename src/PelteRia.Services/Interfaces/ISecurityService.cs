namespace PelteRia.Services.Interfaces;

/// <summary>
/// UsersService hashes passwords through this, both when storing and when comparing them.
/// </summary>
public interface ISecurityService
{
    string GetSha256Hash(string input);
}
