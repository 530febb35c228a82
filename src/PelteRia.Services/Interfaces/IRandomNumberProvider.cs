/*
 * Returns random ints between min and max. It is registered as a singleton.
 */
namespace PelteRia.Services.Interfaces;

public interface IRandomNumberProvider
{
    int Next(int min, int max);
}
