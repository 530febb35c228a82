// Stand-in for the SMS gateway (see README): records and prints each message it is asked to send.
namespace StandInHosts;

public static class Sms
{
    public record Message(string Receptor, string Text);

    public static readonly List<Message> Sent = new();

    public static void Map(WebApplication app)
    {
        // The key and the template are ignored in this stub; a real gateway checks the key and
        // fills the template.
        app.MapGet("v1/{apiKey}/verify/lookup.json", (string receptor, string token, string template) =>
            Send(receptor, token, $"verification code ({template}): {token}"));
        app.MapGet("v1/{apiKey}/sms/send.json", (string receptor, string message) => Send(receptor, message, message));
    }

    private static IResult Send(string receptor, string text, string printed)
    {
        lock (Sent)
            Sent.Add(new Message(receptor, text));
        Console.WriteLine($"[sms] to {receptor}: {printed}");
        return Results.Json(new { @return = new { status = 200, message = "تایید شد" } });
    }
}
