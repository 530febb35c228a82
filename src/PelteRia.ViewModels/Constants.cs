/*
 * Two string constants, one naming an API key header and one naming an API key.
 */
namespace PelteRia.ViewModels;

public class Constants
{
    public const string ApiKeyHeaderName = "X-API-Key";
    public const string ApiKeyName = "ApiKey";
}
