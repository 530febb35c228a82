/*
 * Manages slide-show entries: admin paging, creation, editing, toggling active status, ordering,
 * and a cached list of active slides for display. Uploaded images go to disk as GUID-named .jpg
 * files under the web root's /images/slider folder, and only the returned relative path is stored
 * on the entity. Edit deletes an old image file before saving its replacement. Every query skips
 * rows whose DeleteDate is set. Get serves active slides from the memory cache under the "sliders"
 * key for an hour.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.SlideShow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions;

public class SlideShowService : ISlideShowService
{
    private readonly IUnitOfWork _uow;
    private readonly IMemoryCache _memoryCache;
    private readonly IWebHostEnvironment _env;
    private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Taken once from the unit of work in the constructor. All queries and inserts go through this
    /// set, while saves go through _uow.
    /// </summary>
    private readonly DbSet<SlideShow> _slideShow;

    public SlideShowService(IUnitOfWork uow, IMemoryCache memoryCache, IWebHostEnvironment env, IOptionsSnapshot<SiteSettings> siteSetting, IHttpContextAccessor httpContextAccessor)
    {
        _uow = uow;
        _memoryCache = memoryCache;
        _env = env;
        _siteSetting = siteSetting;
        _httpContextAccessor = httpContextAccessor;
        _slideShow = _uow.Set<SlideShow>();
    }

    public async Task<PagedQueryResult<SlideShowDto>> GetPaged(SliderQueryModel viewModel)
    {
        var model = new PagedQueryResult<SlideShowDto>();

        var query = _slideShow.AsNoTracking().Where(x => x.DeleteDate == null).AsQueryable();

        // The count covers every non-deleted row before paging, so callers can work out the page
        // count. For example, 23 rows with PageSize 10 give TotalItems 23 and three pages.
        model.TotalItems = await query.CountAsync();
        // Page is 1-based. Page 3 with PageSize 10 skips 20 rows and takes rows 21 to 30 in
        // descending Id order, so the newest entries come first.
        model.Items = await query.AsNoTracking().Where(x => x.DeleteDate == null).OrderByDescending(x => x.Id)
            .Select(x => new SlideShowDto()
            {
                Id = x.Id,
                Name = x.Name,
                CreateDate = x.CreateDate,
                ImageLargePath = x.ImageLargePath,
                ImageMediumPath = x.ImageMediumPath,
                ImageSmallPath = x.ImageSmallPath,
                IsActive = x.IsActive,
                Order = x.Order
            }).Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize)
            .ToListAsync();

        return model;
    }

    public async Task Add(SlideShowDto viewModel)
    {
        // New slides always start inactive and need SetStatus before Get returns them. CreateBy
        // reads the user id from the current request, so this needs an HTTP context with a
        // signed-in identity.
        var model = new SlideShow()
        {
            Name = viewModel.Name,
            Url = viewModel.Url,
            CartoonId = viewModel.CartoonId,
            VideoId = viewModel.VideoId,
            AltText = viewModel.AltText,
            ButtonText = viewModel.ButtonText,
            IsActive = false,
            CreateDate = DateTime.Now,
            CreateBy = _httpContextAccessor.HttpContext.User.Identity.GetUserId()
        };

        // The large image is saved unconditionally. The medium and small images are optional, and
        // their paths stay null when they are not uploaded.
        model.ImageLargePath = SaveImage(viewModel.BigImage);
        if (viewModel.MediumImage != null)
        {
            model.ImageMediumPath = SaveImage(viewModel.MediumImage);
        }
        if (viewModel.SmallImage != null)
        {
            model.ImageSmallPath = SaveImage(viewModel.SmallImage);
        }

        // The image files are already written by this point, so a failing SaveChangesAsync leaves
        // them on disk without a row.
        await _slideShow.AddAsync(model);
        await _uow.SaveChangesAsync();
    }

    /// <summary>
    /// Creates the folder on first use, then writes the upload to a fresh GUID name. It returns the
    /// web-relative path, for example "/images/slider/{guid}.jpg". The .jpg extension is fixed
    /// whatever the uploaded type.
    /// </summary>
    private string SaveImage(IFormFile imageFile)
    {
        var serverPath = _env.WebRootPath;
        var relativePath = "/images/slider";
        var path = serverPath + relativePath;
        var imageName = $"/{Guid.NewGuid()}.jpg";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        using (System.IO.FileStream fileStream = new System.IO.FileStream(path + imageName, System.IO.FileMode.Create))
        {
            imageFile.CopyTo(fileStream);
        }

        return relativePath + imageName;
    }

    /// <summary>
    /// Flips IsActive on a tracked entity, so SaveChangesAsync persists it. Unknown or soft-deleted
    /// ids are ignored silently.
    /// </summary>
    public async Task SetStatus(int id)
    {
        var model =
            await _slideShow.FirstOrDefaultAsync(x => x.Id == id && x.DeleteDate == null);

        if (model == null)
        {
            return;
        }
        else
        {
            model.IsActive = !model.IsActive;
            await _uow.SaveChangesAsync();
        }
    }

    public async Task<SlideShowDto> GetById(int id)
    {
        // Returns null when no non-deleted row matches. VideoName falls back to an empty string
        // when no video is linked.
        return await _slideShow.AsNoTracking().Include(x => x.Cartoon).Include(x => x.Video).Where(x => x.Id == id && x.DeleteDate == null)
            .Select(x => new SlideShowDto()
            {
                Id = x.Id,
                Name = x.Name,
                AltText = x.AltText,
                ButtonText = x.ButtonText,
                ImageLargePath = x.ImageLargePath,
                ImageMediumPath = x.ImageMediumPath,
                ImageSmallPath = x.ImageSmallPath,
                IsActive = x.IsActive,
                Url = x.Url,
                CartoonId = x.CartoonId,
                CartoonName = x.Cartoon.Title,
                VideoId = x.VideoId,
                VideoName = x.Video == null ? "" : x.Video.Title
            }).FirstOrDefaultAsync();
    }

    public async Task Edit(SlideShowDto viewModel)
    {
        // Loads a tracked entity so the property changes below are persisted by SaveChangesAsync.
        // A missing or soft-deleted id returns with nothing changed.
        var slideShow = await _slideShow.FirstOrDefaultAsync(x => x.Id == viewModel.Id && x.DeleteDate == null);
        if (slideShow == null) return;

        slideShow.Name = viewModel.Name;
        slideShow.AltText = viewModel.AltText;
        slideShow.ButtonText = viewModel.ButtonText;
        slideShow.CartoonId = viewModel.CartoonId;
        slideShow.VideoId = viewModel.VideoId;
        slideShow.Url = viewModel.Url;
        slideShow.IsActive = viewModel.IsActive;

        // A linked cartoon takes precedence over a custom link. Whenever CartoonId is set, Url is
        // cleared on both the entity and the incoming model.
        if (viewModel.CartoonId != null)
        {
            viewModel.Url = null;
            slideShow.Url = null;
        }

        // Each image is replaced only when a new file is uploaded. The old file is removed first,
        // then the new one is saved and its path stored.
        if (viewModel.BigImage != null)
        {
            DeleteSliderFile(slideShow.ImageLargePath);
            slideShow.ImageLargePath = SaveImage(viewModel.BigImage);
        }
        if (viewModel.MediumImage != null)
        {
            DeleteSliderFile(slideShow.ImageMediumPath);
            slideShow.ImageMediumPath = SaveImage(viewModel.MediumImage);
        }
        if (viewModel.SmallImage != null)
        {
            DeleteSliderFile(slideShow.ImageSmallPath);
            slideShow.ImageSmallPath = SaveImage(viewModel.SmallImage);
        }

        await _uow.SaveChangesAsync();
    }

    /// <summary>
    /// Builds the physical path by putting StaticFilePath from site settings in front of the stored
    /// relative path. The file is deleted only if it exists there.
    /// </summary>
    private void DeleteSliderFile(string path)
    {
        path = _siteSetting.Value.StaticFilePath + path;
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
    }

    /// <summary>
    /// Sets the order directly in SQL without loading the entity. Soft-deleted rows are left
    /// unchanged, and Order is bracketed because it is a SQL keyword.
    /// </summary>
    public async Task SetOrder(int id, int order)
    {
        await _uow.ExecuteSqlCommandAsync(@"UPDATE SlideShow SET [Order] = {0}
                                                WHERE Id = {1} AND DeleteDate IS NULL", order, id);
    }

    public async Task<List<SliderViewModel>> Get()
    {
        // On a cache hit the stored list is returned as is. On a miss, active non-deleted slides
        // are loaded sorted by ascending Order. Changes from Add, Edit, SetStatus or SetOrder
        // appear only after the cached entry expires.
        if (!_memoryCache.TryGetValue("sliders", out List<SliderViewModel> cachedSliders))
        {
            var sliders = await _slideShow.AsNoTracking().Where(x => x.DeleteDate == null && x.IsActive).OrderBy(x => x.Order)
            .Select(x => new SliderViewModel()
            {
                ImageLargePath = x.ImageLargePath,
                ImageMediumPath = x.ImageMediumPath,
                ImageSmallPath = x.ImageSmallPath,
                Url = x.Url,
                AltText = x.AltText,
                ButtonText = x.ButtonText,
                CartoonId = x.Cartoon.UniqueId,
                CartoonTitle = x.Cartoon.Title,
                VideoId = x.Video.UniqueId,
                VideoTitle = x.Video.Title
            })
            .ToListAsync();

            // Absolute expiry of 3600 seconds means one hour from insertion. Size = 1 is set
            // because a size-limited cache requires every entry to declare a size.
            _memoryCache.Set("sliders", sliders,
                new MemoryCacheEntryOptions()
                {
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(3600),
                    Size = 1
                });

            return sliders;
        }
        return cachedSliders;
    }
}
