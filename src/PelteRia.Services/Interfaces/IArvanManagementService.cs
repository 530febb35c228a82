/*
 * Reads synced video and channel data and its sync state, starts a sync, and checks the
 * connection. Only the connection check is asynchronous and cancellable.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Arvan;

namespace PelteRia.Services.Interfaces;

public interface IArvanManagementService
{
    ArvanSummaryViewModel GetSummary();

    PagedQueryResult<ArvanVideoViewModel> GetVideos(ArvanVideoQueryViewModel query);

    List<ArvanChannelViewModel> GetChannels();

    ArvanVideoViewModel GetVideo(string id);

    ArvanSyncStatusViewModel GetSyncStatus();

    ArvanSyncStatusViewModel StartSync();

    Task<ArvanConnectionViewModel> CheckConnectionAsync(CancellationToken cancellationToken = default);
}
