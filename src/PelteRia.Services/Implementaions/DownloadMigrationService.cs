/*
 * Reports how far each video's files have been copied to a separate download host, and probes that
 * host over HTTP for disk and file statistics. The summary, the paged grid and the batch
 * availability lookup all read per-asset migration rows for videos that have a non-empty VideoId.
 * Each video's state comes from the single Status rule over the five asset types. Public links are
 * built from the configured BaseUrl plus the stored DestPath. The host status makes two probes of
 * fetch.php, whose parsed JSON is kept in the memory cache with separate lifetimes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class DownloadMigrationService : IDownloadMigrationService
    {
        // The asset types in the order the UI shows them.
        private static readonly string[] AssetTypes =
            { "master", "mp4_480", "mp4_720", "mp4_1080", "hls" };

        // fetch.php?action=info re-stats the download-host disk on every call.
        // Cache it briefly so spamming the migration page can't hammer that machine.
        private const string InfoCacheKey = "download-host-info";
        /// <summary>
        /// The file list is cached for five minutes, far longer than the 30-second info probe.
        /// </summary>
        private const string ListCacheKey = "download-host-list";
        private static readonly TimeSpan InfoCacheTtl = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan ListCacheTtl = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Both sets come from the unit of work, and every read below uses AsNoTracking, so this
        /// service only queries and never saves.
        /// </summary>
        private readonly DbSet<Video> _video;
        private readonly DbSet<VideoAssetMigration> _asset;
        private readonly IConfiguration _configuration;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IMemoryCache _memoryCache;

        public DownloadMigrationService(IUnitOfWork uow,
            IConfiguration configuration,
            IHttpClientFactory httpClientFactory,
            IMemoryCache memoryCache)
        {
            _video = uow.Set<Video>();
            _asset = uow.Set<VideoAssetMigration>();
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// The trailing slash is trimmed so BuildUrl can always add its own "/" without doubling
        /// it. The value is null when the setting is absent.
        /// </summary>
        private string BaseUrl => _configuration["DownloadHostSetting:BaseUrl"]?.TrimEnd('/');

        /// <summary>Public download URL for a path the download host reported.</summary>
        private string BuildUrl(string destPath)
        {
            // Returns null, not a partial link, when the host base is unset or the row has no
            // path.
            string baseUrl = BaseUrl;
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(destPath))
                return null;

            // Each segment is escaped separately so the slashes stay path separators. For example,
            // "v/a b.mp4" becomes BaseUrl + "/v/a%20b.mp4".
            var escaped = destPath.Split('/').Select(Uri.EscapeDataString);
            return baseUrl + "/" + string.Join("/", escaped);
        }

        public MigrationSummaryViewModel GetSummary()
        {
            // Total is scoped the same way as the Videos grid — otherwise "Total"
            // and the grid sit far apart.
            var (videos, assetsByVideo) = LoadEligibleVideosWithAssets(null, null);
            // Passing null for both filters scopes the summary to every eligible video. A video
            // with no rows gets a null list, which Status reports as "none".
            var statuses = videos.Select(v => Status(assetsByVideo.GetValueOrDefault(v.VideoId))).ToList();

            // The latest time any row was verified is the "last checked" time.
            var lastVerified = assetsByVideo.Values
                                     .SelectMany(a => a)
                                     .Select(a => (DateTime?)a.VerifiedAt)
                                     .DefaultIfEmpty()
                                     .Max();

            return new MigrationSummaryViewModel
            {
                TotalVideosEligible = videos.Count,
                VideosComplete = statuses.Count(s => s == "complete"),
                VideosPartial = statuses.Count(s => s == "partial"),
                VideosNotStarted = statuses.Count(s => s == "none"),
                LastVerifiedAt = lastVerified
            };
        }

        public PagedQueryResult<MigrationVideoViewModel> GetVideos(MigrationVideoQueryViewModel query)
        {
            // Status is not a database column, so the whole search and cartoon-filtered set is
            // loaded and given a status before any status filter, sorting or paging happens in
            // memory.
            var (videos, assetsByVideo) = LoadEligibleVideosWithAssets(query.Search, query.CartoonId);

            var list = videos.Select(v =>
            {
                var assets = assetsByVideo.GetValueOrDefault(v.VideoId) ?? new List<VideoAssetMigration>();
                return new MigrationVideoViewModel
                {
                    VideoDbId = v.Id,
                    ArvanVideoId = v.VideoId,
                    Title = v.Title,
                    CartoonId = v.CartoonId,
                    CartoonTitle = v.CartoonTitle,
                    Status = Status(assets),
                    Assets = BuildAssetViewModels(assets)
                };
            }).ToList();

            // An empty status or "all" keeps every video.
            if (!string.IsNullOrEmpty(query.Status) && query.Status != "all")
                list = list.Where(v => v.Status == query.Status).ToList();

            // Any unknown SortBy value sorts by title. Sorting by status is alphabetical on the
            // strings, so ascending order is complete, none, partial.
            var ordered = query.SortBy switch
            {
                "cartoon" => query.SortDesc ? list.OrderByDescending(v => v.CartoonTitle) : list.OrderBy(v => v.CartoonTitle),
                "status" => query.SortDesc ? list.OrderByDescending(v => v.Status) : list.OrderBy(v => v.Status),
                _ => query.SortDesc ? list.OrderByDescending(v => v.Title) : list.OrderBy(v => v.Title)
            };
            list = ordered.ToList();

            // The page size defaults to 50 and is capped at 500, and a page below 1 becomes 1. For
            // example, Page 3 with PageSize 20 skips 40 items. TotalItems counts the list after
            // the status filter but before paging.
            int pageSize = query.PageSize <= 0 ? 50 : Math.Min(query.PageSize, 500);
            int page = query.Page <= 0 ? 1 : query.Page;

            return new PagedQueryResult<MigrationVideoViewModel>
            {
                TotalItems = list.Count,
                Items = list.Skip((page - 1) * pageSize).Take(pageSize).ToList()
            };
        }

        public Dictionary<string, HostAvailabilityViewModel> GetHostAvailability(IEnumerable<string> arvanVideoIds)
        {
            // One query + one group-by for the whole batch, instead of a query per video.
            var ids = arvanVideoIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();

            var assetsByVideo = _asset.AsNoTracking()
                                      .Where(a => ids.Contains(a.ArvanVideoId))
                                      .ToList()
                                      .GroupBy(a => a.ArvanVideoId)
                                      .ToDictionary(g => g.Key, g => g.ToList());

            var result = new Dictionary<string, HostAvailabilityViewModel>();
            foreach (var id in ids)
            {
                var assets = assetsByVideo.GetValueOrDefault(id) ?? new List<VideoAssetMigration>();
                // Only verified rows can yield a link. This assumes a video has at most one ok row
                // per asset type, since ToDictionary throws on a repeated key.
                var ok = assets.Where(a => a.Ok).ToDictionary(a => a.AssetType);

                // Prefer the progressive MP4, fall back to the master.
                string download = null;
                // The highest MP4 resolution wins. Because the loop breaks on the first ok type,
                // DownloadUrl can still be null if BaseUrl is unset.
                foreach (var type in new[] { "mp4_1080", "mp4_720", "mp4_480", "master" })
                {
                    if (ok.TryGetValue(type, out var a)) { download = BuildUrl(a.DestPath); break; }
                }

                result[id] = new HostAvailabilityViewModel
                {
                    Status = Status(assets),
                    HlsUrl = ok.TryGetValue("hls", out var hls) ? BuildUrl(hls.DestPath) : null,
                    DownloadUrl = download
                };
            }
            return result;
        }

        public List<MigrationAssetViewModel> GetAssets(string arvanVideoId)
        {
            // An unknown id yields no rows, and the result still lists all five types marked not
            // present.
            var assets = _asset.AsNoTracking().Where(a => a.ArvanVideoId == arvanVideoId).ToList();
            return BuildAssetViewModels(assets);
        }

        // ── Shared builders ──────────────────────────────────────────────────

        private List<MigrationAssetViewModel> BuildAssetViewModels(List<VideoAssetMigration> assets)
        {
            // This assumes one row per asset type for the video, since a repeated type makes
            // ToDictionary throw.
            var byType = assets.ToDictionary(a => a.AssetType);
            return AssetTypes.Select(t =>
            {
                byType.TryGetValue(t, out var a);
                return new MigrationAssetViewModel
                {
                    AssetType = t,
                    Present = a != null,
                    Ok = a?.Ok ?? false,
                    Url = a != null ? BuildUrl(a.DestPath) : null,
                    ActualBytes = a?.ActualBytes,
                    VerifiedAt = a?.VerifiedAt,
                    Note = a?.Note
                };
            }).ToList();
        }

        public List<MigrationCartoonViewModel> GetCartoons()
        {
            // Uses the same non-empty VideoId filter as the grid, so each cartoon's VideoCount
            // matches what filtering by it would show. Videos with no Cartoon group under a null
            // title.
            return _video.AsNoTracking()
                         .Where(v => v.VideoId != null && v.VideoId != "")
                         .GroupBy(v => new { v.CartoonId, Title = v.Cartoon != null ? v.Cartoon.Title : null })
                         .Select(g => new MigrationCartoonViewModel
                         {
                             Id = g.Key.CartoonId,
                             Title = g.Key.Title,
                             VideoCount = g.Count()
                         })
                         .OrderByDescending(c => c.VideoCount)
                         .ToList();
        }

        private (List<VideoLite> videos, Dictionary<string, List<VideoAssetMigration>> assetsByVideo) LoadEligibleVideosWithAssets(
            string search, int? cartoonId)
        {
            // This query is reused for both reads below, so the video list and the asset rows
            // share one set of filters.
            var q = _video.AsNoTracking().Where(v => v.VideoId != null && v.VideoId != "");
            if (!string.IsNullOrWhiteSpace(search))
            {
                string s = search.Trim();
                // Matches the trimmed text against the video title or its cartoon's title.
                q = q.Where(v => v.Title.Contains(s) || (v.Cartoon != null && v.Cartoon.Title.Contains(s)));
            }
            if (cartoonId.HasValue)
                q = q.Where(v => v.CartoonId == cartoonId.Value);

            // Projects to VideoLite so only the listed columns are selected.
            var videos = q.Select(v => new VideoLite
            {
                Id = v.Id,
                VideoId = v.VideoId,
                Title = v.Title,
                CartoonId = v.CartoonId,
                CartoonTitle = v.Cartoon != null ? v.Cartoon.Title : null
            }).ToList();

            // Left as a query rather than materialized, so the asset filter becomes a database
            // subquery instead of a list of ids sent in SQL.
            var eligibleVideoIds = q.Select(v => v.VideoId);
            var assetsByVideo = _asset.AsNoTracking()
                                      .Where(a => eligibleVideoIds.Contains(a.ArvanVideoId))
                                      .ToList()
                                      .GroupBy(a => a.ArvanVideoId)
                                      .ToDictionary(g => g.Key, g => g.ToList());

            return (videos, assetsByVideo);
        }

        private static string Status(List<VideoAssetMigration> assets)
        {
            // Any rows at all make the status "partial" unless every type is ok. For example, ok
            // rows for only master and hls, or five failing rows, both give "partial". Complete
            // needs an ok row for all five types.
            if (assets == null || assets.Count == 0)
                return "none";

            var okTypes = assets.Where(a => a.Ok).Select(a => a.AssetType).ToHashSet();
            return AssetTypes.All(okTypes.Contains) ? "complete" : "partial";
        }

        private string FetchKey => _configuration["DownloadHostSetting:FetchKey"];

        /// <summary>
        /// The key is URL-escaped, while the action is inserted as given. Callers here pass only
        /// the constants "info" and "list".
        /// </summary>
        private string FetchUrl(string action) => $"{BaseUrl}/fetch.php?key={Uri.EscapeDataString(FetchKey)}&action={action}";

        public async Task<MigrationHostStatusViewModel> GetHostStatusAsync(CancellationToken cancellationToken = default)
        {
            // Failures never throw from here. They are reported through Error, with CheckedAt
            // still set.
            var status = new MigrationHostStatusViewModel { CheckedAt = DateTime.UtcNow };

            // Without either setting there is nothing to call, so no request is made.
            if (string.IsNullOrEmpty(BaseUrl) || string.IsNullOrEmpty(FetchKey))
            {
                status.Error = "DownloadHostSetting:BaseUrl or DownloadHostSetting:FetchKey is not configured.";
                return status;
            }

            var (info, cached, error) = await GetProbeAsync(InfoCacheKey, "info", InfoCacheTtl, cancellationToken);
            // The info probe is required, so without it the host is treated as unreachable.
            if (info == null)
            {
                status.Error = error;
                return status;
            }

            // Reachable is set even when the info came from the cache, so it reflects the last
            // successful probe within the TTL.
            status.Reachable = true;
            status.Cached = cached;
            status.PhpVersion = GetString(info.Value, "php_version");
            status.ServerSoftware = GetString(info.Value, "server");
            status.VideoDirWritable = GetBool(info.Value, "video_dir_writable");
            status.DiskTotalGb = GetDecimal(info.Value, "disk_total_gb");
            status.DiskFreeGb = GetDecimal(info.Value, "disk_free_gb");
            // Used space is only computed when both totals parsed as numbers.
            if (status.DiskTotalGb.HasValue && status.DiskFreeGb.HasValue)
                status.DiskUsedGb = status.DiskTotalGb.Value - status.DiskFreeGb.Value;

            // The list is cached for longer. If it fails, the disk numbers
            // above are still valid, so that's not an error on its own.
            var (list, listCached, _) = await GetProbeAsync(ListCacheKey, "list", ListCacheTtl, cancellationToken);
            if (list != null)
            {
                // Cached becomes true if either probe was served from the cache.
                status.Cached |= listCached;
                if (list.Value.TryGetProperty("count", out var count) && count.TryGetInt32(out var c))
                    status.VideoFileCount = c;

                if (list.Value.TryGetProperty("files", out var files) && files.ValueKind == JsonValueKind.Array)
                {
                    // Sums the sizes of all listed files, skipping entries whose bytes field is
                    // missing or is not an integer.
                    long bytes = 0;
                    foreach (var f in files.EnumerateArray())
                        if (f.TryGetProperty("bytes", out var b) && b.TryGetInt64(out long v))
                            bytes += v;
                    status.VideoFileBytes = bytes;
                }
            }

            return status;
        }

        /// <summary>
        /// Fetch a read-only fetch.php action, memoized for <paramref name="ttl"/>.
        /// </summary>
        private async Task<(JsonElement? root, bool cached, string error)> GetProbeAsync(
            string cacheKey, string action, TimeSpan ttl, CancellationToken cancellationToken)
        {
            // The parsed JsonDocument itself is cached, and the returned RootElement points into
            // it.
            if (_memoryCache.TryGetValue(cacheKey, out JsonDocument cachedDoc))
                return (cachedDoc.RootElement, true, null);

            try
            {
                var client = _httpClientFactory.CreateClient("downloadhost");
                using var response = await client.GetAsync(FetchUrl(action), cancellationToken);
                string body = await response.Content.ReadAsStringAsync(cancellationToken);

                var document = JsonDocument.Parse(body);
                // Success is decided by the body's "ok" field being literally true, not by the
                // HTTP status code. Failed results are not cached, so the next call retries.
                if (GetBool(document.RootElement, "ok") != true)
                {
                    document.Dispose();
                    return (null, false, $"fetch.php?action={action} returned {(int)response.StatusCode}: {Truncate(body)}");
                }

                // Setting Size to 1 lets the entry be stored even when the cache has a SizeLimit,
                // which rejects entries without a size.
                _memoryCache.Set(cacheKey, document, new MemoryCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = ttl,
                    Size = 1
                });

                return (document.RootElement, false, null);
            }
            catch (Exception ex)
            {
                // This also catches JSON parse errors and cancellation, turning them into an error
                // message instead of letting them propagate.
                return (null, false, ex.Message);
            }
        }

        private static string Truncate(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Keeps the first 200 characters and appends "..." so long error bodies stay readable
            // in the status.
            return value.Length <= 200 ? value : value.Substring(0, 200) + "...";
        }

        private static string GetString(JsonElement el, string prop)
            => el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private static bool? GetBool(JsonElement el, string prop)
            => el.TryGetProperty(prop, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
                ? v.GetBoolean() : (bool?)null;

        private static decimal? GetDecimal(JsonElement el, string prop)
            => el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out decimal d)
                ? d : (decimal?)null;

        /// <summary>
        /// A narrow projection of Video holding just the fields the grid and summary need.
        /// </summary>
        private class VideoLite
        {
            public long Id;
            public string VideoId;
            public string Title;
            public int CartoonId;
            public string CartoonTitle;
        }
    }
}
