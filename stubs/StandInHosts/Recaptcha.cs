// Stand-in for reCAPTCHA's siteverify (see README): success only for the secret the stand-in hosts are started
// with (--RecaptchaSecret) and a non-empty response.
namespace StandInHosts;

public static class Recaptcha
{
    public static void Map(WebApplication app) =>
        app.MapGet("recaptcha/api/siteverify", (string? secret, string? response, IConfiguration configuration) =>
        {
            var error = string.IsNullOrEmpty(secret) || secret != configuration["RecaptchaSecret"] ? "invalid-input-secret"
                : string.IsNullOrEmpty(response) ? "missing-input-response" : null;
            return Results.Json(new Dictionary<string, object>
            {
                ["success"] = error == null,
                ["error-codes"] = error == null ? Array.Empty<string>() : new[] { error }
            });
        });
}
