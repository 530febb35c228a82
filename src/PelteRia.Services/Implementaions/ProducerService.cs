/*
 * Provides producer records for the client and admin sides: name-filtered lists, paged admin
 * listing, creation and editing, and duplicate-name checks. All reads and writes go through a
 * Producer set from the unit of work, and results are mapped to view models with AutoMapper. Add
 * takes the creator from the current request's user, so it needs an HTTP context. GetByName and
 * IsExists take an optional id that excludes the record being edited from the match.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Producer;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PelteRia.Services.Implementaions
{
    public class ProducerService : IProducerService
    {
        #region Constructor

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUnitOfWork _uow;
        private readonly IMapper _mapper;
        private readonly DbSet<Producer> _producer;

        public ProducerService(IHttpContextAccessor httpContextAccessor, IUnitOfWork uow, IMapper mapper)
        {
            _httpContextAccessor = httpContextAccessor;
            _uow = uow;
            _producer = _uow.Set<Producer>();
            _mapper = mapper;
        }

        #endregion

        #region Client

        public async Task<List<ProducerViewModel>> GetList(string? name = null)
        {
            // The query is sorted by name before the optional filter; EF applies both in the same
            // SQL statement.
            var query = _producer.OrderBy(x => x.Name).AsQueryable();

            if (!string.IsNullOrEmpty(name))
                query = query.Where(x => x.Name.Contains(name));

            var result = await query.ToListAsync();
            return _mapper.Map<List<ProducerViewModel>>(result);
        }

        #endregion

        #region Admin
        public int Add(ProducerViewModel viewModel)
        {
            var producer = _mapper.Map<Producer>(viewModel);
            // The creator id and creation time are set here, not taken from the view model.
            producer.UserId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();
            producer.CreateDate = DateTime.Now;

            _producer.Add(producer);
            _uow.SaveChanges();

            // Id holds the database-generated key once SaveChanges has run.
            return producer.Id;
        }


        public void Edit(ProducerViewModel viewModel)
        {
            // Tracked load, so only Name and Description are written back by SaveChanges; other
            // fields keep their stored values.
            var producer = _producer.FirstOrDefault(x => x.Id == viewModel.Id);
            producer.Name = viewModel.Name;
            producer.Description = viewModel.Description;

            _uow.SaveChanges();
        }

        public PagedQueryResult<ProducerViewModel> GetPagedProducer(ProducerQueryViewModel viewModel)
        {
            var result = new PagedQueryResult<ProducerViewModel>();

            var query = _producer.AsNoTracking().OrderByDescending(x => x.CreateDate).AsQueryable();
            // Pages start at 1: for Page 3 and PageSize 10 this skips 20 rows and takes the next
            // 10, newest first.
            var model = query.Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize).ToList();

            // The total counts every producer, not just the current page, so the caller can work
            // out the page count.
            result.TotalItems = query.Count();
            result.Items = _mapper.Map<List<ProducerViewModel>>(model);

            return result;
        }


        public ProducerViewModel GetByName(string name, int? id = default)
        {
            var model = _producer.AsNoTracking().Where(x => x.Name == name);

            if (id.HasValue)
            {
                // When editing, the record with the given id is excluded so it does not match its
                // own name.
                model = model.Where(x => x.Name == name && x.Id != id);
            }

            return _mapper.Map<ProducerViewModel>(model.FirstOrDefault());
        }


        public bool IsExists(string title, int? id = default)
        {
            // Names are compared with surrounding whitespace, inner spaces and zero-width
            // non-joiners (U+200C) removed, so "Ab c" and "Abc" count as duplicates. The id branch
            // excludes the record being edited.
            if (id.HasValue)
                return _producer.Any(x => x.Name.Trim().Replace(" ", "").Replace("\u200C", "") == title.Trim().Replace(" ", "").Replace("\u200C", "") && x.Id != id.Value);
            else
                return _producer.Any(x => x.Name.Trim().Replace(" ", "").Replace("\u200C", "") == title.Trim().Replace(" ", "").Replace("\u200C", ""));

        }


        #endregion
    }
}
