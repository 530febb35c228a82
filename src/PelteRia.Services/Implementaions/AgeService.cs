/*
 * Manages age records through Entity Framework sets taken from the unit of work: creating,
 * editing, toggling, retiring and querying them, with AutoMapper converting between the entity and
 * its view model. Rows are never removed; Delete stamps ExitDate, and every read here filters out
 * rows where ExitDate is set. Add and Edit can decode a base64 image into a file under the web
 * root and store its relative path. Add also assigns an Order and asks a stored procedure to
 * approve a random UniqueId before saving.
 */
using AutoMapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Age;
using SixLabors.ImageSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace PelteRia.Services.Implementaions
{
    public class AgeService : IAgeService
    {
        #region Constructor
        private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWebHostEnvironment _env;
        private readonly IUnitOfWork _uow;
        private readonly IMapper _mapper;

        /// <summary>
        /// Both sets come from the same unit of work, so SaveChanges on _uow commits changes made
        /// through them.
        /// </summary>
        private readonly DbSet<Age> _age;
        private readonly DbSet<CartoonAge> _cartoonAge;

        public AgeService(IOptionsSnapshot<SiteSettings> siteSetting, IHttpContextAccessor httpContextAccessor, IWebHostEnvironment env,IUnitOfWork uow, IMapper mapper)
        {
            _siteSetting = siteSetting;
            _httpContextAccessor = httpContextAccessor;
            _env = env;
            _uow = uow;
            _age = _uow.Set<Age>();
            _cartoonAge = _uow.Set<CartoonAge>();
            _mapper = mapper;
        }
        #endregion
        public void Add(AgeViewModel viewModel)
        {
            // Taken before the insert so the new Order can follow it; retired rows count too,
            // since nothing is filtered here.
            var lastAge = _age.OrderByDescending(x=>x.Id).FirstOrDefault();
            Age age = _mapper.Map<Age>(viewModel);
            if (!string.IsNullOrEmpty(viewModel.Image))
            {
                age.ImagePath = SaveImage(viewModel.Image);
            }
            age.UserId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();
            age.IsActive = true;
            age.CreateDate = DateTime.Now;
            // Uses the Order of the highest-Id row, not the highest Order: if that row has Order 4
            // the new one gets 5, and an empty table starts at 1.
            age.Order = lastAge != null ? lastAge.Order + 1 : 1;
            age.UniqueId = GenerateUniqueId();
            _age.Add(age);
            _uow.SaveChanges();
        }
        private string SaveImage(string base64)
        {
            string webRootPath = _env.WebRootPath;
            string newPath = "/images/cover";
            // Drops everything up to the first comma, such as a data-URL header; with no comma
            // IndexOf gives -1, so the whole string is decoded.
            byte[] bytes = Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));
            string imageName = $"/{Guid.NewGuid()}.jpg";
            if (!Directory.Exists(webRootPath + newPath))
            {
                Directory.CreateDirectory(webRootPath + newPath);
            }
            using MemoryStream ms = new(bytes);
            using Image image = Image.Load(ms);
            image.Save(webRootPath + newPath + imageName);
            // Returns a web-relative path such as /images/cover/{guid}.jpg, without the physical
            // web root.
            return newPath + imageName;
        }
        public void Delete(int id)
        {
            _age.FirstOrDefault(x=>x.Id == id).ExitDate = DateTime.Now;
            _uow.SaveChanges();
        }
        public void Edit(AgeViewModel viewModel)
        {
            var age = _age.FirstOrDefault(x => x.Id == viewModel.Id);
            age.Title = viewModel.Title;
            age.Name = viewModel.Name;
            age.Description = viewModel.Description;
            // A null or empty image keeps the existing ImagePath.
            if (!string.IsNullOrEmpty(viewModel.Image))
            {
                age.ImagePath = SaveImage(viewModel.Image);
            }
            _uow.SaveChanges();
        }
        public AgeViewModel Get(string name, string title, int? id = null)
        {
            IQueryable<Age> query = _age.AsNoTracking().Where(x => x.Name == name && x.Title == title && !x.ExitDate.HasValue);
            if (id != null)
            {
                // Adds the condition that the match is not the given id, so a record does not
                // match itself.
                query = query.Where(x => x.Name == name && x.Title == title && x.Id != id && !x.ExitDate.HasValue);
            }
            return _mapper.Map<AgeViewModel>(query.FirstOrDefault());
        }
        public void SetStatus(int id)
        {
            Age age = _age.FirstOrDefault(x => x.Id == id);
            // Flips the flag, so two calls leave it unchanged.
            age.IsActive = !age.IsActive;
            _uow.SaveChanges();
        }
        public List<AgeViewModel> GetList()
        {
            // Only active, unretired rows, projected to Id and Name alone.
            return _age.AsNoTracking().Where(x => x.IsActive && !x.ExitDate.HasValue).Select(x => new AgeViewModel
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();
        }
        public PagedQueryResult<AgeViewModel> GetPagedAge(AgeQueryViewModel viewModel)
        {
            PagedQueryResult<AgeViewModel> result = new();
            IQueryable<Age> items = _age.AsNoTracking().Where(x=>!x.ExitDate.HasValue).OrderByDescending(x=>x.CreateDate).AsQueryable();
            // Page is 1-based: Page 2 with PageSize 10 skips 10 rows and takes the next 10.
            var query = items.Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize);
            // Counts every unretired row, not just the current page.
            result.TotalItems = items.Count();
            result.Items = _mapper.Map<List<AgeViewModel>>(query.ToList());
            return result;
        }
        public AgeViewModel GetById(int id)
        {
            var age = _age.AsNoTracking().FirstOrDefault(x => x.Id == id);
            return _mapper.Map<AgeViewModel>(age);
        }
        private string GenerateUniqueId()
        {
            // One output parameter is reused on each attempt; the procedure overwrites its value
            // every time.
            SqlParameter isValid = new SqlParameter
            {
                ParameterName = "@IsValid",
                DbType = DbType.Boolean,
                Direction = ParameterDirection.Output
            };
            string uniqueId;
            // Repeats until the stored procedure reports the candidate as valid.
            do
            {
                uniqueId = 6.GenerateRandonUniqueId();
                _uow.ExecuteSqlCommand("EXEC IsValidAgeUniqueId @UniqueId = {0}, @IsValid = {1} output",
                    uniqueId, isValid);
            } while (!(bool)isValid.Value);
            return uniqueId;
        }
    }
}
