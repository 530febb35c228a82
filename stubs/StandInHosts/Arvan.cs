// Stand-in for the Arvan VOD API (see README): the channels and watermarks made through it, and the channels and
// videos of the JSON file named at its start (--ArvanVideos: [{ "id", "title", "videos": [Arvan video objects] }]),
// listed page by page as Arvan lists them. It takes the key it is started with (--ArvanApiKey) and answers 401 to any other.
using System.Collections.Concurrent;
using System.Text.Json;

namespace StandInHosts;

public static class Arvan
{
    public record Channel(string id, string title);

    public record Watermark(string id, string title, string channel_id, string file_name);

    /// <summary>
    /// Channels and watermarks made through this stub live only in these in-memory maps, which
    /// start empty and are lost when the process stops, unlike the real service, which keeps them.
    /// </summary>
    public static readonly ConcurrentDictionary<string, Channel> Channels = new();
    public static readonly ConcurrentDictionary<string, Watermark> Watermarks = new();

    private record FileChannel(string id, string title, List<JsonElement> videos);

    public static void Map(WebApplication app)
    {
        List<FileChannel> File() => app.Configuration["ArvanVideos"] is { } path && System.IO.File.Exists(path)
            ? JsonSerializer.Deserialize<List<FileChannel>>(System.IO.File.ReadAllText(path))!
            : new();
        var vod = app.MapGroup("vod/2.0").AddEndpointFilter((context, next) =>
            app.Configuration["ArvanApiKey"] is { Length: > 0 } key && context.HttpContext.Request.Headers.Authorization == "Apikey " + key
                ? next(context)
                : ValueTask.FromResult<object?>(Results.Json(new { message = "Unauthenticated." }, statusCode: 401)));

        vod.MapGet("channels", (int? page, int? per_page) =>
            Page(File().Select(c => new Channel(c.id, c.title)).Concat(Channels.Values).ToList(), page, per_page));
        vod.MapGet("channels/{channelId}/videos", (string channelId, int? page, int? per_page) =>
            File().FirstOrDefault(c => c.id == channelId) is { } channel ? Page(channel.videos, page, per_page)
            : Channels.ContainsKey(channelId) ? Page(new List<JsonElement>(), page, per_page)
            : Results.Json(new { message = "Channel not found." }, statusCode: 404));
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
            // Only the upload's file name is kept and its bytes are dropped, unlike the real
            // service, which stores the watermark image.
            var watermark = new Watermark(Guid.NewGuid().ToString(), form["title"].ToString(), channelId, file.FileName);
            Watermarks[watermark.id] = watermark;
            return Results.Json(new { message = "Watermark created.", data = watermark }, statusCode: 201);
        }).DisableAntiforgery();
    }

    private static IResult Page<T>(List<T> items, int? page, int? perPage)
    {
        var (current, size) = (page ?? 1, perPage ?? 15);
        return Results.Json(new
        {
            data = items.Skip((current - 1) * size).Take(size),
            meta = new { current_page = current, per_page = size, total = items.Count, last_page = Math.Max(1, (items.Count + size - 1) / size) }
        });
    }
}
