/*
 * Exercises hosting services against the shared API fixture. The Arvan management service, fed
 * from an arvan-videos.json file in the fixture folder, must sync every channel and answer
 * summaries, paged queries and connection checks. The download migration service must turn
 * VideoAssetMigration rows into per-video statuses, host URLs and asset lists. Its host status
 * call must report a video folder's files and disk figures, or the refusal error.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Entities.Model;
using PelteRia.Services.Implementaions;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels.Arvan;
using PelteRia.ViewModels.Migration;

namespace PelteRia.Tests;

[Collection("api")]
public class VideoHostingTests(ApiFixture api)
{
    /// <summary>
    /// Builds fake video i for a channel. The id is the channel id's first eight characters plus a
    /// three-digit index, and even indexes are available. Size is 1000 bytes times i and duration
    /// 60 seconds times i, so video 2 is 2000 bytes and 120 seconds.
    /// </summary>
    private static object ArvanVideo(string channelId, int i) => new
    {
        id = $"{channelId[..8]}-{i:000}", title = $"Episode {i:000}", status = "complete", available = i % 2 == 0, directory_size = "1 MB",
        created_at = DateTime.UtcNow.AddDays(-i).ToString("O"), video_url = $"https://vod.example/{i}/origin.mp4",
        hls_playlist = $"https://vod.example/{i}/master.m3u8", thumbnail_url = $"https://vod.example/{i}/thumb.jpg",
        player_url = $"https://player.example/{i}", mp4_videos = new[] { "h_240_x264", "h_600_x264", "h_1080_x264", "origin" }
            .Select(name => $"https://vod.example/{i}/mp4/{name}.mp4"),
        file_info = new { general = new { size = 1000L * i, duration = 60.0 * i }, video = new { width = 1280, height = 720 } }
    };

    [Fact]
    public async Task ArvanSync_PullsEveryPageAndServesTheSnapshotFromMemoryAndDatabase()
    {
        var channels = new[] { (Id: Guid.NewGuid().ToString(), Title: "Channel A", Count: 120), (Id: Guid.NewGuid().ToString(), Title: "Channel B", Count: 3) };
        File.WriteAllText(Path.Combine(api.Folder, "arvan-videos.json"), JsonSerializer.Serialize(channels.Select(c => new
            { id = c.Id, title = c.Title, videos = Enumerable.Range(1, c.Count).Select(i => ArvanVideo(c.Id, i)) })));
        var arvan = api.Services.GetRequiredService<IArvanManagementService>();

        Assert.True(arvan.StartSync().InProgress);
        var status = arvan.GetSyncStatus();
        // Polls up to 100 times with a 100 ms pause after each poll, about ten seconds in all, and
        // stops once the sync no longer reports progress.
        for (var i = 0; i < 100 && status.InProgress; i++, await Task.Delay(100))
            status = arvan.GetSyncStatus();

        Assert.Equal((false, status.ChannelsTotal, 123, null), (status.InProgress, status.ChannelsDone, status.VideosFetched, status.LastError));
        var summary = arvan.GetSummary();
        // Channel A's sizes sum to 1000 times (1+…+120) = 7,260,000 bytes, and Channel B adds
        // 1000+2000+3000 = 6000 across 3 more videos.
        Assert.Equal((123, 120L * 121 / 2 * 1000 + 6000), (summary.VideoCount, summary.TotalSizeBytes));
        var a = arvan.GetChannels().Single(x => x.Id == channels[0].Id);
        Assert.Equal((120, 120L * 121 / 2 * 1000), (a.VideoCount, a.TotalSizeBytes));

        // Titles sorted descending run from Episode 120 down to Episode 001, so page 3 of 50 holds
        // the last 20, starting at Episode 020.
        var page = arvan.GetVideos(new ArvanVideoQueryViewModel { ChannelId = channels[0].Id, SortBy = "title", SortDesc = true, Page = 3, PageSize = 50 });
        Assert.Equal((120, 20, "Episode 020"), (page.TotalItems, page.Items.Count(), page.Items.First().Title));
        Assert.Equal(3, arvan.GetVideos(new ArvanVideoQueryViewModel { Search = "channel b" }).TotalItems);
        Assert.Equal("Episode 120", arvan.GetVideos(new ArvanVideoQueryViewModel { ChannelId = channels[0].Id, SortBy = "duration", SortDesc = true }).Items.First().Title);

        var video = arvan.GetVideo($"{channels[1].Id[..8]}-002");
        // Of the renditions h_240_x264, h_600_x264, h_1080_x264 and origin, only the 240 and 1080
        // names are expected to yield a quality.
        Assert.Equal(new int?[] { 240, null, 1080, null }, video.Mp4Renditions.Select(x => x.Quality));
        Assert.Equal((true, 120.0, 720, 4), (video.Available, video.DurationSeconds, video.Height, video.Mp4Count));

        // A second instance is built with ActivatorUtilities rather than taken from the container,
        // and it must still report the synced count, renditions and last-sync time.
        var fromDatabase = ActivatorUtilities.CreateInstance<ArvanManagementService>(api.Services);
        Assert.Equal(123, fromDatabase.GetSummary().VideoCount);
        Assert.Equal(new int?[] { 240, null, 1080, null }, fromDatabase.GetVideo(video.Id).Mp4Renditions.Select(x => x.Quality));
        Assert.Equal(summary.LastSyncedAt, fromDatabase.GetSyncStatus().LastSyncedAt);

        var connection = await arvan.CheckConnectionAsync();
        // A successful check reports 200 and is not cached; an immediate repeat on the same
        // service is expected to come from cache.
        Assert.Equal((true, 200, false), (connection.Ok, connection.StatusCode, connection.Cached));
        Assert.True((await arvan.CheckConnectionAsync()).Cached);
        // A derived factory overrides the VOD API key, and its service is expected to get a 401.
        // Await using disposes that factory afterward.
        await using var wrongKey = api.WithWebHostBuilder(builder => builder.ConfigureAppConfiguration((_, config) =>
            config.AddInMemoryCollection(new Dictionary<string, string?> { ["SiteSettings:VodSetting:ApiKey"] = "Apikey wrong" })));
        var refused = await wrongKey.Services.GetRequiredService<IArvanManagementService>().CheckConnectionAsync();
        Assert.Equal((false, 401), (refused.Ok, refused.StatusCode));
    }

    [Fact]
    public void Migration_SummarizesVideosAssetsCartoonsAndTheHost()
    {
        var cartoon = api.AddCartoon("Migration " + ApiFixture.NewId());
        // Of the videos ordered by id, the first gets all five asset types verified and the last
        // gets only an ok mp4_480 row and a failed hls row.
        var (complete, partial) = (cartoon.Video.OrderBy(x => x.Id).First(), cartoon.Video.OrderBy(x => x.Id).Last());
        var verifiedAt = DateTime.Now.AddMinutes(-5);
        api.Db(db =>
        {
            foreach (var type in new[] { "master", "mp4_480", "mp4_720", "mp4_1080", "hls" })
                db.Add(new VideoAssetMigration { ArvanVideoId = complete.VideoId!, AssetType = type, Ok = true, DestPath = $"videos/{complete.Id}/{type} file", VerifiedAt = verifiedAt });
            db.Add(new VideoAssetMigration { ArvanVideoId = partial.VideoId!, AssetType = "mp4_480", Ok = true, DestPath = "p/480.mp4", ActualBytes = 42, VerifiedAt = verifiedAt });
            db.Add(new VideoAssetMigration { ArvanVideoId = partial.VideoId!, AssetType = "hls", Ok = false, DestPath = "p/hls", Note = "Missing segments", VerifiedAt = verifiedAt });
            return db.SaveChanges();
        });
        // Counts every video in the shared database with a non-empty VideoId, so the not-started
        // figure is that count minus the two seeded videos.
        var eligible = api.Db(db => db.Set<Video>().Count(v => v.VideoId != null && v.VideoId != ""));
        using var scope = api.Scope();
        var migration = scope.Get<IDownloadMigrationService>();

        var summary = migration.GetSummary();
        Assert.Equal((eligible, 1, 1, eligible - 2), (summary.TotalVideosEligible, summary.VideosComplete, summary.VideosPartial, summary.VideosNotStarted));
        Assert.Equal(verifiedAt, summary.LastVerifiedAt);
        var videos = migration.GetVideos(new MigrationVideoQueryViewModel { CartoonId = cartoon.Id, SortBy = "status", SortDesc = true });
        // Sorting by status descending puts partial ahead of complete, and the next search uses
        // the uppercased title.
        Assert.Equal(new[] { "partial", "complete" }, videos.Items.Select(x => x.Status));
        Assert.Equal(partial.Id, Assert.Single(migration.GetVideos(new MigrationVideoQueryViewModel { Search = cartoon.Title.ToUpper(), Status = "partial" }).Items).VideoDbId);

        var host = api.HostsUrl.TrimEnd('/');
        var availability = migration.GetHostAvailability(new[] { complete.VideoId!, partial.VideoId!, "missing" });
        // Destination paths are joined to the host URL with spaces percent-encoded, so "mp4_1080
        // file" becomes mp4_1080%20file.
        Assert.Equal(($"{host}/videos/{complete.Id}/mp4_1080%20file", $"{host}/videos/{complete.Id}/hls%20file"),
            (availability[complete.VideoId!].DownloadUrl, availability[complete.VideoId!].HlsUrl));
        // For the partial video the ok mp4_480 path is the expected download link; its hls row is
        // marked not ok and no HLS link is expected.
        Assert.Equal(($"{host}/p/480.mp4", null, "partial"), (availability[partial.VideoId!].DownloadUrl, availability[partial.VideoId!].HlsUrl, availability[partial.VideoId!].Status));
        Assert.Equal("none", availability["missing"].Status);

        var assets = migration.GetAssets(partial.VideoId!);
        // Every asset type is listed in a fixed order even without a row. Present marks rows that
        // exist and Ok copies their flag, so the failed hls row is present but not ok.
        Assert.Equal(new[] { "master", "mp4_480", "mp4_720", "mp4_1080", "hls" }, assets.Select(x => x.AssetType));
        Assert.Equal(new[] { false, true, false, false, true }, assets.Select(x => x.Present));
        Assert.Equal(new[] { false, true, false, false, false }, assets.Select(x => x.Ok));
        Assert.Equal((42L, "Missing segments"), (assets[1].ActualBytes!.Value, assets[4].Note));
        Assert.Equal(2, migration.GetCartoons().Single(x => x.Id == cartoon.Id).VideoCount);
    }

    [Fact]
    public async Task MigrationHostStatus_ReportsTheFolderAndDiskOrTheError()
    {
        // Two files of 300 and 200 bytes give the expected count of 2 and total of 500.
        var folder = Directory.CreateDirectory(Path.Combine(api.Folder, "download-host", "videos"));
        File.WriteAllBytes(Path.Combine(folder.FullName, "a.mp4"), new byte[300]);
        File.WriteAllBytes(Path.Combine(folder.FullName, "b.mp4"), new byte[200]);
        var config = api.Services.GetRequiredService<IConfiguration>();
        // Sets a wrong fetch key in the shared configuration before a scope resolves the service,
        // and expects a 403. The key is then set back to the value the later calls succeed with.
        config["DownloadHostSetting:FetchKey"] = "wrong";
        MigrationHostStatusViewModel refused;
        using (var scope = api.Scope())
            refused = await scope.Get<IDownloadMigrationService>().GetHostStatusAsync();
        config["DownloadHostSetting:FetchKey"] = "test-fetch-key";
        using var okScope = api.Scope();

        var status = await okScope.Get<IDownloadMigrationService>().GetHostStatusAsync();

        Assert.False(refused.Reachable);
        Assert.Contains("403", refused.Error);
        Assert.Equal((true, true, 2, 500L), (status.Reachable, status.VideoDirWritable, status.VideoFileCount, status.VideoFileBytes));
        Assert.True(status.DiskTotalGb > 0 && status.DiskUsedGb == status.DiskTotalGb - status.DiskFreeGb);
        // A third call in the same scope is expected to return the cached status.
        Assert.True((await okScope.Get<IDownloadMigrationService>().GetHostStatusAsync()).Cached);
    }
}
