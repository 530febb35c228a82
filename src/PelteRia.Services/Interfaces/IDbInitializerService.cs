/*
 * Seeds data. Program.cs calls SeedData on every startup, after schema creation.
 */
namespace PelteRia.Services.Interfaces;

public interface IDbInitializerService
{
    void SeedData();
}
