/*
 * Queries about video asset migration: summaries, paged videos, per-video assets, cartoons, and
 * host availability returned as a dictionary keyed by video id. Only the host status check is
 * asynchronous and cancellable.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Migration;

namespace PelteRia.Services.Interfaces;

public interface IDownloadMigrationService
{
    MigrationSummaryViewModel GetSummary();

    PagedQueryResult<MigrationVideoViewModel> GetVideos(MigrationVideoQueryViewModel query);

    Dictionary<string, HostAvailabilityViewModel> GetHostAvailability(IEnumerable<string> arvanVideoIds);

    List<MigrationAssetViewModel> GetAssets(string arvanVideoId);

    List<MigrationCartoonViewModel> GetCartoons();

    Task<MigrationHostStatusViewModel> GetHostStatusAsync(CancellationToken cancellationToken = default);
}
