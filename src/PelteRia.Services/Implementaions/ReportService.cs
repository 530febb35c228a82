/*
 * Serves the user and admin operations on video reports and their report types through one unit of
 * work. Users list active report types and file a report against a video they identify by its
 * unique id. Admins page, create, edit and toggle report types, and page, review and mark reports
 * as seen. Every write changes an entity in a DbSet taken from the unit of work in the constructor
 * and is stored by one SaveChangesAsync call at the end of its method. A lookup that finds nothing
 * throws a plain Exception with one shared message.
 */
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Report;

namespace PelteRia.Services.Implementaions;

public class ReportService : IReportService
{
    #region Props

    private readonly IUnitOfWork _uow;
    /// <summary>
    /// These sets come from the same unit of work, so adds and edits made through them are stored
    /// by its SaveChangesAsync.
    /// </summary>
    private readonly DbSet<ReportType> _reportType;
    private readonly DbSet<Entities.Model.Report> _report;
    private readonly DbSet<Video> _video;

    #endregion

    #region Ctor

    public ReportService(IUnitOfWork uow)
    {
        _uow = uow;
        _reportType = _uow.Set<ReportType>();
        _report = _uow.Set<Entities.Model.Report>();
        _video = _uow.Set<Video>();
    }

    #endregion

    #region User

    /// <summary>
    /// Only active types are offered, sorted by title, and they are read without tracking because
    /// nothing is changed.
    /// </summary>
    public async Task<List<ReportTypeUserDto>> GetUserReportType() =>
        await _reportType.AsNoTracking().Where(x => x.IsActive).OrderBy(x => x.Title).Select(x => new ReportTypeUserDto
        {
            Id = x.Id,
            Title = x.Title
        }).ToListAsync();

    public async Task InsertUserReport(ReportUserDto model)
    {
        // The type must exist and be active, so a user cannot file a report under a type an admin
        // has switched off.
        if (!_reportType.AsNoTracking().Any(x => x.Id == model.ReportTypeId && x.IsActive))
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        // The caller sends the video's UniqueId, and the internal Id found here is what the report
        // stores as its foreign key.
        var video = await _video.AsNoTracking().FirstOrDefaultAsync(x => x.UniqueId == model.VideoId);
        if (video == null)
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        await _report.AddAsync(new Entities.Model.Report()
        {
            ReportTypeId = model.ReportTypeId,
            Description = model.Description.Trim(),
            IsSeen = false,
            CreateDate = DateTime.Now,
            UserId = model.UserId,
            VideoId = video.Id
        });

        await _uow.SaveChangesAsync();
    }

    #endregion

    #region Admin

    public async Task<PagedQueryResult<ReportTypeDto>> GetPagedReportType(ReportTypeQueryDto model)
    {
        var result = new PagedQueryResult<ReportTypeDto>();

        var query = _reportType.AsNoTracking().OrderByDescending(x => x.CreateDate);

        // The count covers the whole table before paging, so the caller can work out the page
        // count.
        result.TotalItems = await query.CountAsync();

        // Paging example: Page 3 with PageSize 10 skips 20 rows and returns rows 21 to 30; Page 1
        // skips none.
        result.Items = await query.Skip((model.Page - 1) * model.PageSize).Take(model.PageSize).Select(x =>
            new ReportTypeDto()
            {
                Id = x.Id,
                Title = x.Title,
                Description = x.Description,
                IsActive = x.IsActive,
                CreateDate = x.CreateDate
            }).ToListAsync();

        return result;
    }

    public async Task AddReportType(ReportTypeDto model)
    {
        await _reportType.AddAsync(new ReportType()
        {
            Title = model.Title.Trim(),
            Description = model.Description?.Trim(),
            IsActive = false,
            CreateDate = DateTime.Now
        });

        await _uow.SaveChangesAsync();
    }

    public async Task EditReport(ReportTypeDto model)
    {
        // The entity is tracked here, unlike in the read queries, so changing its properties is
        // enough for SaveChangesAsync to issue an update.
        var entity = await _reportType.FirstOrDefaultAsync(x => x.Id == model.Id);

        if (entity == null)
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        entity.Title = model.Title.Trim();
        entity.Description = model.Description?.Trim();

        await _uow.SaveChangesAsync();
    }

    public async Task SetStatus(int id)
    {
        var entity = await _reportType.FindAsync(id);

        if (entity == null)
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        // The flag is flipped rather than set, so calling this twice restores the original state.
        entity.IsActive = !entity.IsActive;

        await _uow.SaveChangesAsync();
    }

    public async Task<PagedQueryResult<ReportDto>> GetPagedReport(ReportQueryDto model)
    {
        var result = new PagedQueryResult<ReportDto>();

        var query = _report.AsNoTracking().Include(x => x.ReportType).Include(x => x.Video).Include(x => x.User)
            .Include(x => x.UserReview).OrderByDescending(x => x.CreateDate);

        result.TotalItems = await query.CountAsync();

        // The related ReportType, Video, User and UserReview rows give the type title, video
        // title, reporter mobile and reviewer name; the same paging arithmetic as above applies.
        result.Items = await query.Skip((model.Page - 1) * model.PageSize).Take(model.PageSize).Select(x =>
            new ReportDto
            {
                Id = x.Id,
                ReportTypeName = x.ReportType.Title,
                VideoTitle = x.Video.Title,
                VideoUrl = $"https://video-portal.example/video/{x.Video.UniqueId}",
                Description = x.Description,
                Mobile = x.User.Mobile,
                IsSeen = x.IsSeen,
                CreateDate = x.CreateDate,
                ReviewDate = x.ReviewDate,
                ReviewerDisplayName = x.UserReview.Name,
                ReviewDescription = x.ReviewDescription
            }).ToListAsync();

        return result;
    }

    public async Task AddReportReview(ReportDto model)
    {
        var entity = await _report.FindAsync(model.Id);

        if (entity == null)
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        // A new review overwrites any earlier reviewer, date and text, and it leaves IsSeen
        // unchanged.
        entity.ReviewerUserId = model.ReviewerUserId;
        entity.ReviewDate = DateTime.Now;
        entity.ReviewDescription = model.ReviewDescription?.Trim();

        await _uow.SaveChangesAsync();
    }

    public async Task SetSeen(int id)
    {
        var entity = await _report.FindAsync(id);
        if (entity == null)
        {
            throw new Exception("مقادیر ورودی نامعتبر است");
        }

        // The save runs only when the flag actually changes, so repeated calls write nothing.
        if (!entity.IsSeen)
        {
            entity.IsSeen = true;
            await _uow.SaveChangesAsync();
        }
    }

    public async Task<List<SatraReportDto>> GetSatraReport(int page, int pageSize) =>
        await _report.AsNoTracking().Include(x => x.Video).OrderByDescending(x => x.Id).Skip((page - 1) * pageSize).Take(pageSize).Select(x =>
            new SatraReportDto
            {
                VideoTitle = x.Video.Title.Trim(),
                Description = x.Description.Trim(),
                CreateDate = x.CreateDate
            }).ToListAsync();

    #endregion
}
