// Stand-in for the Arvan VOD API (see README): the channels and watermarks made through it.
using System.Collections.Concurrent;

namespace StandInHosts;

public static class Arvan
{
    public record Channel(string id, string title);

    public record Watermark(string id, string title, string channel_id, string file_name);

    public static readonly ConcurrentDictionary<string, Channel> Channels = new();
    public static readonly ConcurrentDictionary<string, Watermark> Watermarks = new();

    public static void Map(WebApplication app)
    {
        var vod = app.MapGroup("vod/2.0").AddEndpointFilter((context, next) =>
            context.HttpContext.Request.Headers.Authorization.ToString().StartsWith("Apikey ")
                ? next(context)
                : ValueTask.FromResult<object?>(Results.Json(new { message = "Unauthenticated." }, statusCode: 401)));

        vod.MapPost("channels", (Channel request) =>
        {
            var channel = new Channel(Guid.NewGuid().ToString(), request.title);
            Channels[channel.id] = channel;
            return Results.Json(new { message = "Channel created.", data = channel }, statusCode: 201);
        });
        vod.MapPost("channels/{channelId}/watermarks", async (string channelId, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Channels.ContainsKey(channelId) || form.Files["watermark"] is not { Length: > 0 } file)
                return Results.Json(new { message = "The channel or the watermark file is not valid." }, statusCode: 422);
            var watermark = new Watermark(Guid.NewGuid().ToString(), form["title"].ToString(), channelId, file.FileName);
            Watermarks[watermark.id] = watermark;
            return Results.Json(new { message = "Watermark created.", data = watermark }, statusCode: 201);
        }).DisableAntiforgery();
    }
}
