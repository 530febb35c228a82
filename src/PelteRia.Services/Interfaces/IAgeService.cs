/*
 * Declares operations on age entries: full and paged listing, add, edit and delete. It also covers
 * lookup by name and title with an optional id, a status change by id, and fetch by id.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Age;
using System.Collections.Generic;

namespace PelteRia.Services.Interfaces
{
    public interface IAgeService
    {
        List<AgeViewModel> GetList();

        PagedQueryResult<AgeViewModel> GetPagedAge(AgeQueryViewModel viewModel);

        void Add(AgeViewModel viewModel);

        void Edit(AgeViewModel viewModel);

        void Delete(int id);

        AgeViewModel Get(string name, string title, int? id = null);

        void SetStatus(int id);

        AgeViewModel GetById(int id);

    }
}
