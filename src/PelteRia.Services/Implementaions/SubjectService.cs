/*
 * Manages subject records through Entity Framework: lookups, paging, creation, editing, soft
 * deletion by stamping ExitDate, and toggling IsActive. Several reads skip rows whose ExitDate is
 * set, and writes load a tracked entity, change it, then commit through the unit of work's
 * SaveChanges. Add and Edit turn an optional base64 cover into a JPEG under the web root, and Add
 * also assigns a running Order and a six-character UniqueId that a stored procedure confirms. The
 * subject list from the GetSubjectByActiveVideo procedure is cached in memory for an hour.
 */
#nullable disable
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PelteRia.Utilities;
using PelteRia.ViewModels.Subject;
using System.Data;
using AutoMapper;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using SixLabors.ImageSharp;

namespace PelteRia.Services.Implementaions;

public class SubjectService : ISubjectService
{
    #region constractor
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
    private readonly IMemoryCache _memoryCache;
    private readonly IWebHostEnvironment _env;
    private readonly IUnitOfWork _uow;
    private readonly IMapper _mapper;
    /// <summary>
    /// Both sets are taken once from the unit of work, so their changes are saved by the same
    /// _uow.SaveChanges calls.
    /// </summary>
    private readonly DbSet<Subject> _subject;
    private readonly DbSet<CartoonSubject> _cartoonSubject;
    public SubjectService(IHttpContextAccessor httpContextAccessor, IOptionsSnapshot<SiteSettings> siteSetting, IMemoryCache memoryCache
        , IWebHostEnvironment env, IUnitOfWork uow, IMapper mapper)
    {
        _httpContextAccessor = httpContextAccessor;
        _siteSetting = siteSetting;
        _memoryCache = memoryCache;
        _env = env;
        _uow = uow;
        _subject = _uow.Set<Subject>();
        _cartoonSubject = _uow.Set<CartoonSubject>();
        _mapper = mapper;
    }
    #endregion

    public SubjectViewModel GetByName(string name, string title, int? id = null)
    {
        var res = _subject.AsNoTracking().Where(x =>
            x.Name == name
            && x.Title == title
            && x.ExitDate == null);

        if (id != null)
        {
            // With an id, the record with that id is also excluded, so a match can only be another
            // live subject with the same name and title; the result is null when none is found.
            res = res.Where(x => x.Name == name
             && x.Title == title
             && x.Id != id
             && x.ExitDate == null);
        }
        return _mapper.Map<SubjectViewModel>(res.FirstOrDefault());
    }

    public PagedQueryResult<SubjectViewModel> GetPagedSubject(SubjectQueryViewModel viewModel)
    {
        PagedQueryResult<SubjectViewModel> queryResult = new();

        IQueryable<Subject> subjects = _subject
            .AsNoTracking()
            .Where(x => x.ExitDate == null)
            .OrderByDescending(x => x.CreateDate)
            .AsQueryable();

        // Page is 1-based: Page 3 with PageSize 10 skips 20 rows and takes 10.
        IQueryable<Subject> pageItems = subjects
            .Skip((viewModel.Page - 1) * viewModel.PageSize)
            .Take(viewModel.PageSize);

        // Counts the whole filtered query, not just the page, so the caller can work out the page
        // count.
        queryResult.TotalItems = subjects.Count();
        queryResult.Items = _mapper.Map<List<SubjectViewModel>>(pageItems.ToList());

        return queryResult;
    }

    public void Add(SubjectViewModel viewModel)
    {
        /// order find
        var lastSubject = _subject.OrderByDescending(x => x.Id).FirstOrDefault();
        /// mapping
        Subject subject = _mapper.Map<Subject>(viewModel);
        /// cover save
        if (!string.IsNullOrEmpty(viewModel.Image))
        {
            subject.ImagePath = SaveImage(viewModel.Image);
        }
        subject.UserId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();
        subject.IsActive = true;
        subject.CreateDate = DateTime.Now;
        // The next Order comes from the row with the highest Id, not the highest Order: if that
        // row has Order 7 the new subject gets 8, and an empty table gives 1.
        subject.Order = lastSubject != null ? lastSubject.Order + 1 : 1;
        subject.UniqueId = GenerateUniqueId();
        _subject.Add(subject);
        _uow.SaveChanges();
    }
    public void Delete(int id)
    {
        // The id must exist, or FirstOrDefault returns null and the assignment throws; the row
        // stays in the table with ExitDate set.
        _subject.FirstOrDefault(x => x.Id == id).ExitDate = DateTime.Now;
        _uow.SaveChanges();
    }
    public SubjectViewModel GetById(int id)
    {
        var subject = _subject.AsNoTracking().FirstOrDefault(x => x.Id == id);
        return _mapper.Map<SubjectViewModel>(subject);
    }

    public void Edit(SubjectViewModel viewModel)
    {
        // Title, Name and Description are overwritten; the cover changes only when a new image
        // string is sent, so an empty Image keeps the old ImagePath.
        var subject = _subject.FirstOrDefault(x => x.Id == viewModel.Id);

        subject.Title = viewModel.Title.Trim();
        subject.Name = viewModel.Name.Trim();
        subject.Description = viewModel.Description;

        /// cover save
        if (!string.IsNullOrEmpty(viewModel.Image))
        {
            subject.ImagePath = SaveImage(viewModel.Image);
        }

        _uow.SaveChanges();
    }

    private string SaveImage(string base64)
    {
        string path = _env.WebRootPath;
        string folderPath = "/images/cover";
        // Everything up to the first comma is dropped, removing a data-URI prefix; with no comma
        // IndexOf gives -1, so the whole string is decoded.
        byte[] imageBytes = Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));

        // A new GUID per call means each upload gets a new file.
        string fileName = $"/{Guid.NewGuid()}.jpg";
        if (!Directory.Exists(path + folderPath))
        {
            Directory.CreateDirectory(path + folderPath);
        }

        using (MemoryStream stream = new(imageBytes))
        {
            using var image = Image.Load(stream);
            // ImageSharp picks the encoder from the .jpg extension, so any format it can load is
            // re-encoded as JPEG; the returned path is relative to the web root.
            image.Save(path + folderPath + fileName);
        }
        return folderPath + fileName;
    }
    public void SetStatus(int id)
    {
        var res = _subject.FirstOrDefault(x => x.Id == id);
        // Flips the current value, so two calls return the subject to its first state.
        res.IsActive = !res.IsActive;
        _uow.SaveChanges();
    }

    public List<SubjectViewModel> GetList(bool isActive = false)
    {
        var res = _subject.Where(x => x.ExitDate == null);
        // With isActive false, inactive subjects are included too; only Id and Name are filled in.
        if (isActive == true)
        {
            res = res.Where(x => x.IsActive);
        }
        return res.Select(x => new SubjectViewModel()
        {
            Id = x.Id,
            Name = x.Name
        }).ToList();
    }

    public List<SubjectListViewModel> Get()
    {
        return _subject.Where(x => x.ExitDate == null).Select(x => new SubjectListViewModel()
        {
            Id = x.Id,
            Name = x.Name
        }).ToList();
    }
    public List<Api_SubjectViewModel> GetSubjectByActiveVideo()
    {
        var cacheKey = "Subject-by-active-video";

        // A hit returns the cached list instance itself, so callers share one object until it
        // expires.
        if (_memoryCache.TryGetValue(cacheKey, out List<Api_SubjectViewModel> viewModel)) return viewModel;
        string sql = "EXEC [dbo].[GetSubjectByActiveVideo]";
             var result = _uow.Set<Sp_GetSubjectByActiveVideo>()
                .FromSqlRaw(sql)
                .ToList();
             viewModel = _mapper.Map<List<Api_SubjectViewModel>>(result);

        var cachExp = TimeSpan.FromSeconds(3600);

        // SetSize(1) gives the entry a size, which a memory cache with a SizeLimit requires.
        var cacheEntryOptions = new MemoryCacheEntryOptions()
        .SetAbsoluteExpiration(cachExp)
        .SetSize(1);

        _memoryCache.Set(cacheKey, viewModel, cacheEntryOptions);

        return viewModel;
    }

    public List<ViewModels.Video.Subjects> GetByCartoonId(int cartoonId)
    {
        // Only the linked subject's Id and Name are projected, so the result lists every subject
        // linked to the cartoon.
        return _cartoonSubject.AsNoTracking().Include(x => x.Subject).Where(x => x.CartoonId == cartoonId).Select(x => new ViewModels.Video.Subjects()
        {
            Id = x.Subject.Id,
            Name = x.Subject.Name
        }).ToList();
    }

    #region Privates
    private string GenerateUniqueId()
    {
        var validationParameter = new Microsoft.Data.SqlClient.SqlParameter
        {
            ParameterName = "@IsValid",
            DbType = DbType.Boolean,
            Direction = ParameterDirection.Output
        };

        string uniqueId;

        // Repeats until the procedure sets @IsValid to true; the same output parameter is reused,
        // so each call overwrites its Value before the check.
        do
        {
            uniqueId = ExtensionMethods.GenerateRandonUniqueId(6);

            _uow.ExecuteSqlCommand("EXEC IsValidSubjectUniqueId @UniqueId = {0}, @IsValid = {1} output"
               , uniqueId
               , validationParameter);

        } while (!(bool)validationParameter.Value);

        return uniqueId;
    }
    #endregion
}
