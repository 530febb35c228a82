/*
 * Keeps an in-memory catalogue of remote VOD channels and videos, rebuilt by a background sync and
 * backed by snapshot tables in the database. StartSync launches SyncAsync, which pages through the
 * remote API, writes the rows and the sync-state row through PersistAsync, and only then swaps the
 * new lists into the shared fields. Every read method calls EnsureLoaded first; it re-reads the
 * state row at most once per freshness window and reloads the snapshot tables only when their sync
 * time differs from the one in memory. All shared fields are guarded by _lock, while _loadGate
 * lets only one thread reload from the database at a time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Arvan;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class ArvanManagementService : IArvanManagementService
    {
        /// <summary>
        /// In-memory snapshot holder. State lives in the process for as long as the API runs, so the
        /// back-office touches Arvan at most once per sync instead of once per page load. Reads are
        /// lock-free copies of the latest snapshot; invalidation always replaces the whole snapshot and
        /// never mutates it, so a reader never sees a half-updated collection. A cold process hydrates
        /// the last sync from <c>ArvanSyncState</c>/<c>ArvanVideoSnapshot</c> instead of asking Arvan.
        /// </summary>
        private const int StateRowId = 1;
        /// <summary>
        /// Rows per SaveChangesAsync call in PersistAsync; 1,234 videos are written as batches of
        /// 500, 500 and 234.
        /// </summary>
        private const int InsertBatchSize = 500;
        /// <summary>
        /// Minimum gap between database checks of the stored sync state; EnsureLoaded skips the
        /// database entirely inside this window.
        /// </summary>
        private static readonly TimeSpan FreshnessCheckTtl = TimeSpan.FromSeconds(30);
        /// <summary>
        /// How long a connection result is served again, marked as Cached, before a new request is
        /// made.
        /// </summary>
        private static readonly TimeSpan ConnectionCacheTtl = TimeSpan.FromSeconds(60);

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ILogger<ArvanManagementService> _logger;
        /// <summary>
        /// Guards every mutable field below; it is held only for short field reads and writes,
        /// never across awaits or database queries.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Allows one thread at a time to reload from the database, so concurrent readers that find
        /// the data stale do not all query it.
        /// </summary>
        private readonly SemaphoreSlim _loadGate = new(1, 1);

        /// <summary>
        /// Replaced as a whole list under _lock and never modified afterwards, so a reader may
        /// enumerate a reference taken under the lock after releasing it.
        /// </summary>
        private List<ArvanVideoViewModel> _videos = new();
        private List<ArvanChannelViewModel> _channels = new();
        /// <summary>
        /// Sync time reported to callers; it comes from the stored state row or from a sync that
        /// just finished in this process.
        /// </summary>
        private DateTime? _lastSyncedAt;
        /// <summary>
        /// Sync time of the lists currently held in memory; EnsureLoaded compares it with the
        /// stored value to decide whether to reload.
        /// </summary>
        private DateTime? _loadedSyncedAt;
        /// <summary>
        /// False until the first load attempt finishes, which keeps IsFresh false and forces the
        /// first read to go to the database.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// MinValue makes the first freshness comparison always fail.
        /// </summary>
        private DateTime _lastFreshnessCheck = DateTime.MinValue;

        // sync progress
        private bool _syncInProgress;
        /// <summary>
        /// Progress counters reset by StartSync and advanced by SyncAsync once per channel.
        /// </summary>
        private int _channelsDone;
        private int _channelsTotal;
        private int _videosFetched;
        private string _lastError;

        // connection check cache
        private ArvanConnectionViewModel _lastConnection;

        public ArvanManagementService(
            IHttpClientFactory httpClientFactory,
            IServiceScopeFactory scopeFactory,
            ILogger<ArvanManagementService> logger)
        {
            _httpClientFactory = httpClientFactory;
            _scopeFactory = scopeFactory;
            _logger = logger;
        }

        /// <summary>
        /// Totals are computed on every call from the current snapshot; a video with no size or
        /// duration counts as zero.
        /// </summary>
        public ArvanSummaryViewModel GetSummary()
        {
            EnsureLoaded();
            lock (_lock)
            {
                // Hours are rounded to one decimal, e.g. videos of 5400 s and 1800 s give 7200 /
                // 3600 = 2.0, and 4000 s gives 1.1.
                return new ArvanSummaryViewModel
                {
                    ChannelCount = _channels.Count,
                    VideoCount = _videos.Count,
                    TotalSizeBytes = _videos.Sum(v => v.SizeBytes ?? 0),
                    TotalDurationHours = Math.Round(_videos.Sum(v => v.DurationSeconds ?? 0) / 3600.0, 1),
                    LastSyncedAt = _lastSyncedAt,
                    SyncInProgress = _syncInProgress
                };
            }
        }

        /// <summary>
        /// Filters, sorts and pages the in-memory list; the whole filtered set is materialised so
        /// TotalItems reflects every match before paging.
        /// </summary>
        public PagedQueryResult<ArvanVideoViewModel> GetVideos(ArvanVideoQueryViewModel query)
        {
            EnsureLoaded();
            List<ArvanVideoViewModel> source;
            // Only the reference is read under the lock; filtering runs on that list without the
            // lock because snapshots are replaced rather than mutated.
            lock (_lock) { source = _videos; }

            IEnumerable<ArvanVideoViewModel> filtered = source;

            if (!string.IsNullOrWhiteSpace(query.ChannelId))
                filtered = filtered.Where(v => v.ChannelId == query.ChannelId);

            if (!string.IsNullOrWhiteSpace(query.Search))
            {
                var term = query.Search.Trim();
                // Case-insensitive substring match on title or channel title; a null title or
                // channel title counts as no match.
                filtered = filtered.Where(v =>
                    (v.Title?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (v.ChannelTitle?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // sort
            filtered = query.SortBy switch
            {
                "title" => query.SortDesc ? filtered.OrderByDescending(v => v.Title) : filtered.OrderBy(v => v.Title),
                "duration" => query.SortDesc ? filtered.OrderByDescending(v => v.DurationSeconds) : filtered.OrderBy(v => v.DurationSeconds),
                "created" => query.SortDesc ? filtered.OrderByDescending(v => v.CreatedAt) : filtered.OrderBy(v => v.CreatedAt),
                _ => query.SortDesc ? filtered.OrderByDescending(v => v.SizeBytes) : filtered.OrderBy(v => v.SizeBytes)
            };

            // An unrecognised or null SortBy falls to sorting by size; null keys sort before any
            // value in ascending order.
            var all = filtered.ToList();
            // Page size defaults to 50 when zero or negative and is capped at 500, so a request
            // for 800 yields 500.
            var pageSize = query.PageSize <= 0 ? 50 : Math.Min(query.PageSize, 500);
            var page = query.Page <= 0 ? 1 : query.Page;

            // Pages are 1-based: page 3 with size 50 skips 100 items and takes the next 50.
            return new PagedQueryResult<ArvanVideoViewModel>
            {
                TotalItems = all.Count,
                Items = all.Skip((page - 1) * pageSize).Take(pageSize).ToList()
            };
        }

        /// <summary>
        /// Returns a new sorted list, largest total size first, so callers cannot reorder the
        /// shared list.
        /// </summary>
        public List<ArvanChannelViewModel> GetChannels()
        {
            EnsureLoaded();
            lock (_lock)
            {
                return _channels.OrderByDescending(c => c.TotalSizeBytes).ToList();
            }
        }

        /// <summary>
        /// Returns the instance held in the snapshot, or null when no video has this id.
        /// </summary>
        public ArvanVideoViewModel GetVideo(string id)
        {
            EnsureLoaded();
            lock (_lock)
            {
                return _videos.FirstOrDefault(v => v.Id == id);
            }
        }

        public ArvanSyncStatusViewModel GetSyncStatus()
        {
            EnsureLoaded();
            lock (_lock)
            {
                return BuildStatus();
            }
        }

        /// <summary>
        /// Check-and-set under the lock means a second call while a sync is running just reports
        /// the current progress instead of starting another.
        /// </summary>
        public ArvanSyncStatusViewModel StartSync()
        {
            lock (_lock)
            {
                if (_syncInProgress)
                    return BuildStatus();

                _syncInProgress = true;
                _lastError = null;
                _channelsDone = 0;
                _channelsTotal = 0;
                _videosFetched = 0;
            }

            // Runs detached from the caller; exceptions are handled inside the task, and the
            // finally block always clears the in-progress flag.
            _ = Task.Run(async () =>
            {
                try { await SyncAsync(); }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Arvan sync failed");
                    lock (_lock) { _lastError = ex.Message; }
                    // Passing a null sync time records the error while keeping the previously
                    // stored last-sync time.
                    await SaveSyncStateAsync(null, ex.Message);
                }
                finally { lock (_lock) { _syncInProgress = false; } }
            });

            // Status is built after the task is started, so it reports InProgress true with
            // counters reset to zero.
            lock (_lock) { return BuildStatus(); }
        }

        /// <summary>
        /// Runs a tiny request against Arvan to verify the connection.
        /// Cached for <see cref="ConnectionCacheTtl"/> so reopening the page does not re-hit the CDN.
        /// </summary>
        public async Task<ArvanConnectionViewModel> CheckConnectionAsync(CancellationToken cancellationToken = default)
        {
            // A hit returns a copy flagged as Cached, leaving the stored result unchanged.
            lock (_lock)
            {
                if (_lastConnection != null && DateTime.UtcNow - _lastConnection.CheckedAt < ConnectionCacheTtl)
                {
                    return new ArvanConnectionViewModel
                    {
                        Ok = _lastConnection.Ok,
                        CheckedAt = _lastConnection.CheckedAt,
                        StatusCode = _lastConnection.StatusCode,
                        Error = _lastConnection.Error,
                        Cached = true
                    };
                }
            }

            // CheckedAt is taken before the request, so the cache window is measured from when the
            // check started.
            var result = new ArvanConnectionViewModel { CheckedAt = DateTime.UtcNow };
            try
            {
                var client = _httpClientFactory.CreateClient("vodservice");
                // Requests a single channel so the call stays as small as possible; any status
                // outside 2xx is reported with its code and reason.
                using var response = await client.GetAsync("vod/2.0/channels?per_page=1", cancellationToken);
                result.StatusCode = (int)response.StatusCode;
                result.Ok = response.IsSuccessStatusCode;
                if (!result.Ok)
                    result.Error = $"Arvan returned {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                // Any exception, cancellation included, is turned into Error and cached in the
                // same way as a failed status.
                result.Error = ex.Message;
            }

            lock (_lock) { _lastConnection = result; }
            return result;
        }

        /// <summary>
        /// Reads several shared fields without locking, so every caller invokes it while holding
        /// _lock.
        /// </summary>
        private ArvanSyncStatusViewModel BuildStatus() => new()
        {
            InProgress = _syncInProgress,
            ChannelsDone = _channelsDone,
            ChannelsTotal = _channelsTotal,
            VideosFetched = _videosFetched,
            LastSyncedAt = _lastSyncedAt,
            LastError = _lastError
        };

        /// <summary>
        /// Builds the new lists locally and publishes them only at the end; if any page fails after
        /// retries, the exception leaves the previous snapshot in place.
        /// </summary>
        private async Task SyncAsync()
        {
            var client = _httpClientFactory.CreateClient("vodservice");

            var channels = await FetchAllPagesAsync(client, "vod/2.0/channels", perPage: 50);
            // Setting the total after listing channels lets progress read as done out of total
            // while the videos are fetched.
            lock (_lock) { _channelsTotal = channels.Count; }

            var newVideos = new List<ArvanVideoViewModel>();
            var newChannels = new List<ArvanChannelViewModel>();

            foreach (var ch in channels)
            {
                var channelId = GetString(ch, "id");
                // A channel without a title falls back to its id for display.
                var channelTitle = GetString(ch, "title") ?? channelId;

                var videos = await FetchAllPagesAsync(client, $"vod/2.0/channels/{channelId}/videos", perPage: 100);

                long channelSize = 0;
                foreach (var v in videos)
                {
                    var video = ParseVideo(v, channelId, channelTitle);
                    newVideos.Add(video);
                    channelSize += video.SizeBytes ?? 0;
                }

                newChannels.Add(new ArvanChannelViewModel
                {
                    Id = channelId,
                    Title = channelTitle,
                    VideoCount = videos.Count,
                    TotalSizeBytes = channelSize
                });

                // Counters advance after each channel, so status polls see progress before the
                // whole sync completes.
                lock (_lock)
                {
                    _channelsDone++;
                    _videosFetched += videos.Count;
                }
            }

            // Persist before publishing so readers never see a snapshot that is missing elsewhere.
            var syncedAt = DateTime.UtcNow;
            await PersistAsync(newVideos, newChannels, syncedAt);

            // Publishing also sets _loadedSyncedAt and the freshness time, so the next reads serve
            // these lists without checking the database.
            lock (_lock)
            {
                _videos = newVideos;
                _channels = newChannels;
                _lastSyncedAt = syncedAt;
                _loadedSyncedAt = syncedAt;
                _loaded = true;
                // Restarts the freshness window, so EnsureLoaded trusts the just-published lists
                // for the next 30 seconds.
                _lastFreshnessCheck = DateTime.UtcNow;
                _lastError = null;
            }
        }

        /// <summary>
        /// Serves reads from memory. At most once per <see cref="FreshnessCheckTtl"/> it checks the stored
        /// sync state and reloads the snapshot from the database only when a different one was published.
        /// Never calls Arvan while a user is waiting on a page.
        /// </summary>
        private void EnsureLoaded()
        {
            // Lock-only fast path; most reads return here without touching the gate or the
            // database.
            if (IsFresh())
                return;

            _loadGate.Wait();
            try
            {
                // Checked again after acquiring the gate because another thread may have refreshed
                // the data while this one waited.
                if (IsFresh())
                    return;

                try
                {
                    using var scope = _scopeFactory.CreateScope();
                    var db = scope.ServiceProvider.GetRequiredService<TalroVanContext>();

                    // The single state row may be absent, in which case syncedAt is null and
                    // matches an unloaded or never-synced snapshot.
                    var state = db.ArvanSyncState.AsNoTracking().FirstOrDefault(s => s.Id == StateRowId);
                    var syncedAt = AsUtc(state?.LastSyncedAt);

                    lock (_lock)
                    {
                        _lastFreshnessCheck = DateTime.UtcNow;
                        // While a sync is running, the stored values are older than its live
                        // progress, so they are not copied over it.
                        if (!_syncInProgress)
                        {
                            _lastSyncedAt = syncedAt;
                            _lastError = state?.LastError;
                        }

                        // Same sync time as in memory means the tables hold what is already
                        // loaded; only the freshness time moves forward.
                        if (_loaded && _loadedSyncedAt == syncedAt)
                            return;
                    }

                    // Materialise before projecting, and outside the lock, so the query never keeps a
                    // connection open while request threads contend on _lock.
                    var videos = db.ArvanVideoSnapshot.AsNoTracking().ToList().Select(ToViewModel).ToList();
                    var channels = db.ArvanChannelSnapshot.AsNoTracking().ToList().Select(ToViewModel).ToList();

                    lock (_lock)
                    {
                        // A concurrent sync may have published something newer while the query ran.
                        if (_loaded && _loadedSyncedAt.HasValue && syncedAt.HasValue && _loadedSyncedAt > syncedAt)
                            return;

                        // Readers that already took the old list keep enumerating it; new readers
                        // see these lists.
                        _videos = videos;
                        _channels = channels;
                        _loadedSyncedAt = syncedAt;
                        _loaded = true;
                    }
                }
                catch (Exception ex)
                {
                    // Marking the data as loaded after a failure keeps serving the current,
                    // possibly empty, lists and delays the next database attempt until the window
                    // expires.
                    lock (_lock)
                    {
                        _lastFreshnessCheck = DateTime.UtcNow;
                        _loaded = true;
                    }
                    _logger.LogWarning(ex, "Failed to load the Arvan snapshot from the database");
                }
            }
            finally
            {
                _loadGate.Release();
            }
        }

        /// <summary>
        /// Always false before the first load; afterwards true for 30 seconds after the last check
        /// or publish.
        /// </summary>
        private bool IsFresh()
        {
            lock (_lock)
            {
                return _loaded && DateTime.UtcNow - _lastFreshnessCheck < FreshnessCheckTtl;
            }
        }

        /// <summary>
        /// Replaces both snapshot tables and the state row as one unit run through
        /// ExecuteInTransactionAsync. Rows lacking an id, or a channel id for videos, are skipped
        /// and only the first row per id is kept, so the stored tables can hold fewer rows than the
        /// in-memory lists published by SyncAsync.
        /// </summary>
        private async Task PersistAsync(List<ArvanVideoViewModel> videos, List<ArvanChannelViewModel> channels, DateTime syncedAt)
        {
            // Collapse repeated ids before keying.
            var videoRows = videos
                .Where(v => !string.IsNullOrEmpty(v.Id) && !string.IsNullOrEmpty(v.ChannelId))
                .GroupBy(v => v.Id)
                .Select(g => ToRow(g.First(), syncedAt))
                .ToList();
            var channelRows = channels
                .Where(c => !string.IsNullOrEmpty(c.Id))
                .GroupBy(c => c.Id)
                .Select(g => ToRow(g.First(), syncedAt))
                .ToList();

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<TalroVanContext>();

            await db.ExecuteInTransactionAsync(async () =>
            {
                // Raw deletes clear the tables without loading rows into the context.
                await db.ExecuteSqlCommandAsync("DELETE FROM dbo.ArvanVideoSnapshot");
                await db.ExecuteSqlCommandAsync("DELETE FROM dbo.ArvanChannelSnapshot");
                // Clears anything tracked before the inserts so SaveChangesAsync writes only the
                // new rows.
                db.ChangeTracker.Clear();

                // Clearing the tracker after each batch keeps the context from accumulating every
                // inserted entity across the whole sync.
                foreach (var batch in channelRows.Chunk(InsertBatchSize))
                {
                    db.ArvanChannelSnapshot.AddRange(batch);
                    await db.SaveChangesAsync();
                    db.ChangeTracker.Clear();
                }

                foreach (var batch in videoRows.Chunk(InsertBatchSize))
                {
                    db.ArvanVideoSnapshot.AddRange(batch);
                    await db.SaveChangesAsync();
                    db.ChangeTracker.Clear();
                }

                // Runs in the same transaction as the inserts, with a null error, so a successful
                // sync clears any earlier error.
                await UpsertStateAsync(db, syncedAt, null);
            });
        }

        /// <summary>
        /// Used on the failure path; a failure to record state is only logged so it cannot mask the
        /// original sync error.
        /// </summary>
        private async Task SaveSyncStateAsync(DateTime? syncedAt, string error)
        {
            try
            {
                using var scope = _scopeFactory.CreateScope();
                var db = scope.ServiceProvider.GetRequiredService<TalroVanContext>();
                await UpsertStateAsync(db, syncedAt, error);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to record Arvan sync state");
            }
        }

        /// <summary>
        /// Creates the single state row on first use, then updates it in place.
        /// </summary>
        private static async Task UpsertStateAsync(TalroVanContext db, DateTime? syncedAt, string error)
        {
            var state = await db.ArvanSyncState.FirstOrDefaultAsync(s => s.Id == StateRowId);
            if (state == null)
            {
                state = new ArvanSyncState { Id = StateRowId };
                db.ArvanSyncState.Add(state);
            }

            // A null sync time leaves the stored last-sync value unchanged, while the error is
            // always overwritten, so passing null clears it.
            if (syncedAt.HasValue)
                state.LastSyncedAt = syncedAt;
            state.LastError = error;
            state.UpdatedAt = DateTime.UtcNow;

            await db.SaveChangesAsync();
        }

        // SQL returns DateTimeKind.Unspecified; every stored value was written as UTC.
        private static DateTime? AsUtc(DateTime? value)
            => value == null ? null : DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);

        // Unspecified values are taken as UTC; anything else is converted so everything downstream is UTC.
        private static DateTime? ToUtc(DateTime? value)
            => value == null
                ? null
                : value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value.Value.ToUniversalTime();

        #region Mapping

        /// <summary>
        /// An empty or null rendition list is stored as a null column, and CreatedAt is normalised
        /// to UTC before saving.
        /// </summary>
        private static ArvanVideoSnapshot ToRow(ArvanVideoViewModel v, DateTime syncedAt) => new()
        {
            Id = v.Id,
            ChannelId = v.ChannelId,
            ChannelTitle = v.ChannelTitle,
            Title = v.Title,
            Status = v.Status,
            Available = v.Available,
            DurationSeconds = v.DurationSeconds,
            SizeBytes = v.SizeBytes,
            DirectorySize = v.DirectorySize,
            Width = v.Width,
            Height = v.Height,
            VideoUrl = v.VideoUrl,
            HlsPlaylist = v.HlsPlaylist,
            ThumbnailUrl = v.ThumbnailUrl,
            PlayerUrl = v.PlayerUrl,
            Mp4Count = v.Mp4Count,
            Mp4RenditionsJson = (v.Mp4Renditions == null || v.Mp4Renditions.Count == 0)
                ? null
                : JsonSerializer.Serialize(v.Mp4Renditions),
            CreatedAt = ToUtc(v.CreatedAt),
            SyncedAt = syncedAt
        };

        private static ArvanChannelSnapshot ToRow(ArvanChannelViewModel c, DateTime syncedAt) => new()
        {
            Id = c.Id,
            Title = c.Title,
            VideoCount = c.VideoCount,
            TotalSizeBytes = c.TotalSizeBytes,
            SyncedAt = syncedAt
        };

        /// <summary>
        /// Database times come back with an unspecified kind and are marked UTC; the sync time is
        /// not mapped back onto the view model.
        /// </summary>
        private static ArvanVideoViewModel ToViewModel(ArvanVideoSnapshot r) => new()
        {
            Id = r.Id,
            ChannelId = r.ChannelId,
            ChannelTitle = r.ChannelTitle,
            Title = r.Title,
            Status = r.Status,
            Available = r.Available,
            DurationSeconds = r.DurationSeconds,
            SizeBytes = r.SizeBytes,
            DirectorySize = r.DirectorySize,
            Width = r.Width,
            Height = r.Height,
            VideoUrl = r.VideoUrl,
            HlsPlaylist = r.HlsPlaylist,
            ThumbnailUrl = r.ThumbnailUrl,
            PlayerUrl = r.PlayerUrl,
            Mp4Count = r.Mp4Count,
            Mp4Renditions = DeserializeRenditions(r.Mp4RenditionsJson),
            CreatedAt = AsUtc(r.CreatedAt)
        };

        private static ArvanChannelViewModel ToViewModel(ArvanChannelSnapshot r) => new()
        {
            Id = r.Id,
            Title = r.Title,
            VideoCount = r.VideoCount,
            TotalSizeBytes = r.TotalSizeBytes
        };

        /// <summary>
        /// Null, empty, invalid or JSON null all give an empty list, so a null column reads back
        /// the same as a video with no renditions.
        /// </summary>
        private static List<ArvanMp4RenditionViewModel> DeserializeRenditions(string json)
        {
            if (string.IsNullOrEmpty(json))
                return new List<ArvanMp4RenditionViewModel>();
            try
            {
                return JsonSerializer.Deserialize<List<ArvanMp4RenditionViewModel>>(json) ?? new List<ArvanMp4RenditionViewModel>();
            }
            catch (JsonException)
            {
                return new List<ArvanMp4RenditionViewModel>();
            }
        }

        /// <summary>
        /// Maps one API video object to the view model; fields that are missing or of an unexpected
        /// JSON type become null rather than throwing.
        /// </summary>
        private static ArvanVideoViewModel ParseVideo(JsonElement v, string channelId, string channelTitle)
        {
            var fileInfo = GetObject(v, "file_info");
            var general = GetObject(fileInfo, "general");
            var video = GetObject(fileInfo, "video");

            long? sizeBytes = null;
            if (general.HasValue)
            {
                if (general.Value.TryGetProperty("size", out var sizeEl))
                {
                    // Size is accepted as a JSON number or a numeric string, so both 1048576 and
                    // "1048576" yield 1048576; anything else leaves it null.
                    if (sizeEl.ValueKind == JsonValueKind.Number && sizeEl.TryGetInt64(out var n))
                        sizeBytes = n;
                    else if (sizeEl.ValueKind == JsonValueKind.String && long.TryParse(sizeEl.GetString(), out var s))
                        sizeBytes = s;
                }
            }

            double? durationSeconds = null;
            if (general.HasValue)
            {
                if (general.Value.TryGetProperty("duration", out var durationEl) &&
                    durationEl.ValueKind == JsonValueKind.Number)
                {
                    durationSeconds = durationEl.GetDouble();
                }
            }

            var renditions = new List<ArvanMp4RenditionViewModel>();
            if (v.TryGetProperty("mp4_videos", out var mp4sEl) && mp4sEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var el in mp4sEl.EnumerateArray())
                {
                    if (el.ValueKind != JsonValueKind.String)
                        continue;
                    var url = el.GetString();
                    // Work out the resolution from the CDN path's h_NNN segment, e.g.
                    // .../vod/<id>/mp4/h_480_x264_avc_q_24.mp4
                    renditions.Add(new ArvanMp4RenditionViewModel { Quality = BucketQuality(url), Url = url });
                }
            }

            DateTime? createdAt = null;
            // A timestamp without an offset is taken as UTC, and one with an offset is converted
            // to UTC.
            if (v.TryGetProperty("created_at", out var cEl) &&
                cEl.ValueKind == JsonValueKind.String &&
                DateTime.TryParse(cEl.GetString(), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var dt))
            {
                createdAt = dt;
            }

            var model = new ArvanVideoViewModel
            {
                Id = GetString(v, "id"),
                ChannelId = channelId,
                ChannelTitle = channelTitle,
                Title = GetString(v, "title"),
                Status = GetString(v, "status")
            };
            // Only the JSON literal true counts; a string "true" or a missing property gives
            // false.
            model.Available = v.TryGetProperty("available", out var availEl) && availEl.ValueKind == JsonValueKind.True;
            model.DurationSeconds = durationSeconds;
            model.SizeBytes = sizeBytes;
            model.DirectorySize = GetString(v, "directory_size");
            // Width and height come from file_info.video and stay null when that object or the
            // numeric value is missing.
            model.Width = video.HasValue && video.Value.TryGetProperty("width", out var wEl) && wEl.ValueKind == JsonValueKind.Number ? wEl.GetInt32() : null;
            model.Height = video.HasValue && video.Value.TryGetProperty("height", out var hEl) && hEl.ValueKind == JsonValueKind.Number ? hEl.GetInt32() : null;
            model.VideoUrl = GetString(v, "video_url");
            model.HlsPlaylist = GetString(v, "hls_playlist");
            model.ThumbnailUrl = GetString(v, "thumbnail_url");
            model.PlayerUrl = GetString(v, "player_url");
            model.Mp4Count = renditions.Count;
            model.Mp4Renditions = renditions;
            model.CreatedAt = createdAt;

            return model;
        }

        // Bucket a CDN height into a standard quality tier; heights outside every tier yield no quality.
        private static readonly (int Quality, int Min, int Max)[] QualityTiers =
        {
            (144, 90, 190),
            (240, 190, 300),
            (360, 300, 400),
            (480, 400, 570),
            (720, 640, 820),
            (1080, 960, 1200),
        };

        /// <summary>
        /// Captures the digits between h_ and the next underscore in the rendition URL.
        /// </summary>
        private static readonly Regex HeightRegex = new(@"h_(\d+)_", RegexOptions.Compiled);

        /// <summary>
        /// Returns the first tier whose inclusive range holds the height: h_480 gives 480 and h_190
        /// gives 144, since the earlier tier matches first; h_600 falls in no tier and gives null.
        /// </summary>
        private static int? BucketQuality(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            var match = HeightRegex.Match(url);
            if (!match.Success || !int.TryParse(match.Groups[1].Value, out var height))
                return null;

            foreach (var (quality, min, max) in QualityTiers)
            {
                if (height >= min && height <= max)
                    return quality;
            }
            return null;
        }

        /// <summary>
        /// Numbers and other non-string values yield null, as does a non-object element.
        /// </summary>
        private static string GetString(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var p))
                return null;
            return p.ValueKind == JsonValueKind.String ? p.GetString() : null;
        }

        /// <summary>
        /// Missing or non-object properties give null, which lets nested lookups chain through the
        /// nullable overload.
        /// </summary>
        private static JsonElement? GetObject(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var p))
                return null;
            return p.ValueKind == JsonValueKind.Object ? p : (JsonElement?)null;
        }

        /// <summary>
        /// Carries a null through, so file_info then general can be read without checking each
        /// level.
        /// </summary>
        private static JsonElement? GetObject(JsonElement? el, string prop)
        {
            if (!el.HasValue) return null;
            return GetObject(el.Value, prop);
        }

        /// <summary>
        /// Walks all pages of an Arvan list endpoint. Total pages come from meta.last_page; we stop
        /// when we reach it or receive an empty page.
        /// </summary>
        private async Task<List<JsonElement>> FetchAllPagesAsync(HttpClient client, string endpoint, int perPage)
        {
            // Pages are 1-based and every item from every page is gathered into one list.
            var results = new List<JsonElement>();
            var page = 1;

            while (true)
            {
                // With no query string yet, page 2 of channels becomes
                // vod/2.0/channels?per_page=50&page=2.
                var separator = endpoint.Contains('?') ? "&" : "?";
                var url = $"{endpoint}{separator}per_page={perPage}&page={page}";

                var json = await GetJsonWithRetryAsync(client, url);

                var count = 0;
                if (json.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in data.EnumerateArray())
                    {
                        // Each item is cloned so it stays usable independently of the parsed page
                        // it came from.
                        results.Add(item.Clone());
                        count++;
                    }
                }

                // Without meta.last_page the current page counts as the last, so only one page is
                // fetched.
                var lastPage = page;
                if (json.TryGetProperty("meta", out var meta) && meta.ValueKind == JsonValueKind.Object &&
                    meta.TryGetProperty("last_page", out var lp) && lp.ValueKind == JsonValueKind.Number)
                {
                    lastPage = lp.GetInt32();
                }

                // Stops at the reported last page or at the first empty page, whichever comes
                // first.
                if (page >= lastPage || count == 0)
                    break;

                page++;
                // Short pause between page requests to space out calls to the API.
                await Task.Delay(150);
            }

            return results;
        }

        /// <summary>
        /// Makes up to six attempts: 429 and 5xx responses wait and retry, and any thrown
        /// exception, including non-success codes from EnsureSuccessStatusCode, is recorded and
        /// retried after the same wait.
        /// </summary>
        private static async Task<JsonElement> GetJsonWithRetryAsync(HttpClient client, string url)
        {
            const int maxAttempts = 6;
            Exception lastError = null;

            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    using var response = await client.GetAsync(url);

                    if (response.StatusCode == HttpStatusCode.TooManyRequests || (int)response.StatusCode >= 500)
                    {
                        // The wait doubles from 2 s, giving 2, 4, 8, 16, 32 and then 60 s, where
                        // 64 is capped to 60.
                        await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Pow(2, attempt) * 2, 60)));
                        continue;
                    }

                    response.EnsureSuccessStatusCode();
                    var stream = await response.Content.ReadAsStreamAsync();
                    using var doc = await JsonDocument.ParseAsync(stream);
                    // The root is cloned because the document is disposed when this scope ends.
                    return doc.RootElement.Clone();
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Pow(2, attempt) * 2, 60)));
                }
            }

            // When every attempt ended in 429 or 5xx, no exception was recorded, so the thrown
            // exception has no inner exception.
            throw new Exception("Arvan API request failed after retries: " + url, lastError);
        }

        #endregion
    }
}
