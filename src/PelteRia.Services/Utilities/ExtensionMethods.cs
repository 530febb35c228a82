using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;

namespace PelteRia.Utilities;

public static class ExtensionMethods
{
    private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public static int GetUserId(this IIdentity identity)
    {
        var claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.UserData);
        return int.TryParse(claim?.Value, out var userId) ? userId : 0;
    }

    public static string GetMobile(this IIdentity identity) =>
        (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.MobilePhone)?.Value;

    public static string GenerateRandonUniqueId(this int length) =>
        RandomNumberGenerator.GetString(Letters, length);

    public static string GenerateReferrerCode() =>
        RandomNumberGenerator.GetString(Letters[..26] + Letters[^10..], 6);
}
