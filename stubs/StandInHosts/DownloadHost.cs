// Stand-in for the download host's fetch.php (see README): actions info and list over the folder named at its
// start (--DownloadFolder), with its files and the real figures of its disk; a wrong key (--FetchKey) answers ok:false.
namespace StandInHosts;

public static class DownloadHost
{
    public static void Map(WebApplication app) =>
        app.MapGet("fetch.php", (string? key, string? action, IConfiguration configuration) =>
        {
            var folder = new DirectoryInfo(configuration["DownloadFolder"] ?? ".");
            if (string.IsNullOrEmpty(key) || key != configuration["FetchKey"])
                return Results.Json(new { ok = false, error = "Invalid key." }, statusCode: 403);
            if (action == "info")
            {
                var drive = new DriveInfo(folder.FullName);
                return Results.Json(new
                {
                    ok = true, php_version = "stand-in", server = "StandInHosts", video_dir_writable = folder.Exists,
                    disk_total_gb = Math.Round(drive.TotalSize / 1073741824m, 2), disk_free_gb = Math.Round(drive.AvailableFreeSpace / 1073741824m, 2)
                });
            }
            if (action == "list")
            {
                var files = folder.Exists ? folder.GetFiles("*", SearchOption.AllDirectories) : [];
                return Results.Json(new
                {
                    ok = true, count = files.Length,
                    files = files.Select(f => new { name = Path.GetRelativePath(folder.FullName, f.FullName), bytes = f.Length })
                });
            }
            return Results.Json(new { ok = false, error = "Unknown action." }, statusCode: 400);
        });
}
