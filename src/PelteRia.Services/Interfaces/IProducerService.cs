/*
 * Lists, adds, edits and pages producers, and looks them up by name. Add returns an int, and
 * GetByName and IsExists take an optional id that defaults to null.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Producer;

namespace PelteRia.Services.Interfaces;

public interface IProducerService
{
    Task<List<ProducerViewModel>> GetList(string? name = null);

    int Add(ProducerViewModel viewModel);

    void Edit(ProducerViewModel viewModel);

    PagedQueryResult<ProducerViewModel> GetPagedProducer(ProducerQueryViewModel viewModel);

    ProducerViewModel GetByName(string name, int? id = default);

    bool IsExists(string title, int? id = default);
}
