/*
 * Adds, edits and lists languages, plain or paged, and looks one up by name with an optional id.
 * Every call is synchronous.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Language;

namespace PelteRia.Services.Interfaces;

public interface ILanguageService
{
    void Add(LanguageViewModel viewModel);

    void Edit(LanguageViewModel viewModel);

    LanguageViewModel GetByName(string name, int? id = null);

    List<LanguageViewModel> GetList();

    PagedQueryResult<LanguageViewModel> GetPagedLanguage(LanguageQueryModel viewModel);
}
