/*
 * Cartoon operations: adding, editing, status changes, paged and filtered listing, watermark
 * lookup by cartoon or video, bookmarks, rates and viewer logging. Admin-style methods take int
 * ids, while GetActiveById, UpdateBookmark and UpdateRate take string ids. Only Count, Get and
 * LogViewer are asynchronous.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Cartoon;
using PelteRia.ViewModels.Watermark;

namespace PelteRia.Services.Interfaces;

public interface ICartoonService
{
    void Add(CartoonViewModel viewModel);

    PagedQueryResult<CartoonViewModel> GetPagedCartoon(CartoonQueryViewModel viewModel);

    Task<int> Count();

    Task<List<CartoonViewModel>> Get(string name = null);

    CartoonViewModel GetById(int id);

    void Edit(CartoonViewModel viewModel);

    void SetStatus(int id);

    List<WatermarkViewModel> GetWatermarkByCartoonId(int cartoonId);

    List<WatermarkViewModel> GetWatermarkByVideoId(int videoId);

    List<NewestCartoonViewModel> GetNewest();

    bool UpdateBookmark(string cartoonId);

    decimal UpdateRate(string cartoonId, decimal rate);

    ActiveCartoonViewModel GetActiveById(string id);

    PagedCartoonViewModel GetFrontPagedCartoon(CartoonQueryViewModel queryModel);

    Task LogViewer(string uniqueId);

    bool IsExists(string title, int? id = null);

    CartoonBookmarkPagedViewModel GetPagedCartoonBookmark(int page, int pageSize = 12);
}
