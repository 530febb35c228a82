/*
 * Handles admin-side adding, renaming, lookup and paging of Language records, mapping between
 * LanguageViewModel and the Language entity with AutoMapper. Every method uses the one Language
 * set taken from the unit of work in the constructor. The writing methods commit with SaveChanges
 * straight away.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Language;

namespace PelteRia.Services.Implementaions;

public class LanguageService : ILanguageService
{
    #region constructor

    private readonly IUnitOfWork _uow;
    private readonly IMapper _mapper;
    private readonly Microsoft.EntityFrameworkCore.DbSet<Language> _language;
    public LanguageService(IUnitOfWork uow, IMapper mapper)
    {
        this._uow = uow;
        this._language = this._uow.Set<Language>();
        this._mapper = mapper;
    }
    #endregion

    #region AdminSite
    public void Add(LanguageViewModel viewModel)
    {
        var language = this._mapper.Map<Language>(viewModel);
        this._language.Add(language);
        this._uow.SaveChanges();
    }

    public void Edit(LanguageViewModel viewModel)
    {
        // Loads the tracked entity and changes only its Name, so SaveChanges below writes that one
        // field; viewModel.Id is expected to match an existing row.
        this._language.FirstOrDefault(x => x.Id == viewModel.Id).Name = viewModel.Name;
        this._uow.SaveChanges();
    }

    public LanguageViewModel GetByName(string name, int? id = null)
    {
        var data = this._language.Where(x => x.Name == name);
        // With an id, this looks for a different language already using the name, so a record
        // being edited is not counted as its own duplicate.
        if (id.HasValue)
            return this._mapper.Map<LanguageViewModel>(data.FirstOrDefault(x => x.Id != id));
        return this._mapper.Map<LanguageViewModel>(data.FirstOrDefault());
    }

    public List<LanguageViewModel> GetList()
    {
        return _mapper.Map<List<LanguageViewModel>>(_language.ToList());
    }

    public PagedQueryResult<LanguageViewModel> GetPagedLanguage(LanguageQueryModel viewModel)
    {
        var result = new PagedQueryResult<LanguageViewModel>();

        var data = this._language.AsNoTracking().AsQueryable();
        // Page is 1-based: Page 3 with PageSize 10 skips 20 rows and takes the next 10.
        var pageItems = data.Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize);

        // Counts the whole unpaged set, so TotalItems lets the caller work out the number of
        // pages.
        result.TotalItems = data.Count();
        result.Items = this._mapper.Map<List<LanguageViewModel>>(pageItems.ToList());

        return result;
    }
    #endregion
}
