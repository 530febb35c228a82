using PelteRia.ViewModels;
using PelteRia.ViewModels.SlideShow;

namespace PelteRia.Services.Interfaces;

/// <summary>
/// Slide show management; SetOrder gives one slide, found by id, a new order value.
/// </summary>
public interface ISlideShowService
{
    Task<PagedQueryResult<SlideShowDto>> GetPaged(SliderQueryModel viewModel);

    Task Add(SlideShowDto viewModel);

    Task SetStatus(int id);

    Task<SlideShowDto> GetById(int id);

    Task Edit(SlideShowDto viewModel);

    Task SetOrder(int id, int order);

    Task<List<SliderViewModel>> Get();
}
