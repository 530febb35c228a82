/*
 * Manages tag records: listing, paging, single and bulk creation, renaming, name lookups, and the
 * tags linked to a cartoon, all through the shared unit of work. No query here filters on a
 * deletion date, so reads see every tag row. A single add stamps the current user, the time and a
 * six-character UniqueId confirmed by a stored procedure in a retry loop.
 */
#nullable disable
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Tag;
using System.Data;

namespace PelteRia.Services.Implementaions;

public class TagService : ITagService
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IUnitOfWork _uow;
    private readonly IMapper _mapper;
    private readonly DbSet<Tag> _tag;
    private readonly DbSet<CartoonTag> _cartoonTag;
    public TagService(IHttpContextAccessor httpContextAccessor, IUnitOfWork uow, IMapper mapper)
    {
        _httpContextAccessor = httpContextAccessor;
        _uow = uow;
        _tag = _uow.Set<Tag>();
        _cartoonTag = _uow.Set<CartoonTag>();
        _mapper = mapper;
    }
    public List<TagViewModel> GetList()
    {
        var res = _tag.ToList();
        return _mapper.Map<List<TagViewModel>>(res);
    }
    public List<TagViewModel> GetTagByUsed(string name)
    {
        // The {0} placeholder makes FromSqlRaw send name as a parameter rather than splicing it
        // into the SQL text.
        string sql = "EXEC GetTagByUsed @Name = {0}";
        var tags = _uow.Set<Sp_GetTagByUsed>()
           .FromSqlRaw(sql, name).ToList();
        return _mapper.Map<List<TagViewModel>>(tags);
    }

    /// <summary>
    /// Names are only trimmed; duplicates in the list or against existing tags are not checked, and
    /// an empty list returns an empty list.
    /// </summary>
    public List<int> AddRange(List<string> names)
    {
        var tags = new List<Tag>(); 
        foreach (var item in names)
        {
            tags.Add(new Tag
            {
                Name = item.Trim(),
                CreateDate = DateTime.Now
            });
        }

        _tag.AddRange(tags);
        _uow.SaveChanges();

        // The Ids are read after SaveChanges, which fills in the keys the database generated, in
        // the order the names were given.
        return tags.Select(x => x.Id).ToList();
    }

    public PagedQueryResult<TagViewModel> GetPagedTag(TagQueryViewModel viewModel)
    {
        PagedQueryResult<TagViewModel> queryResult = new();

        IQueryable<Tag> tags = _tag.AsNoTracking()
            .OrderByDescending(x => x.CreateDate)
            .AsQueryable();

        // Page is 1-based: Page 2 with PageSize 20 skips 20 rows and takes the next 20.
        IQueryable<Tag> pageItems = tags.Skip((viewModel.Page - 1) * viewModel.PageSize)
           .Take(viewModel.PageSize);

        // TotalItems counts all tags, not just the current page.
        queryResult.TotalItems = tags.Count();
        queryResult.Items = _mapper.Map<List<TagViewModel>>(pageItems.ToList());

        return queryResult;
    }

    public void Add(TagViewModel viewModel)
    {
        var tag = _mapper.Map<Tag>(viewModel);
        tag.Name = viewModel.Name.Trim();
        tag.UserId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();
        tag.CreateDate = DateTime.Now;
        tag.UniqueId = GenerateUniqueId();
        _tag.Add(tag);
        _uow.SaveChanges();
    }

    public void Edit(TagViewModel viewModel)
    {
        var tag = _tag.FirstOrDefault(x => x.Id == viewModel.Id);
        tag.Name = viewModel.Name.Trim();

        _uow.SaveChanges();
    }

    public TagViewModel GetByName(string name, int? id = null)
    {
        var res = _tag.AsNoTracking().Where(x => x.Name == name);
        if (id != null)
        {
            // With an id, that tag is excluded, so a result means another tag already has the
            // name; null means none does.
            res = res.Where(x => x.Name == name && x.Id != id);
        }
        return _mapper.Map<TagViewModel>(res.FirstOrDefault());
    }

    public TagViewModel GetById(int id)
    {
        var res = _tag.AsNoTracking().FirstOrDefault(x => x.Id == id);
        return _mapper.Map<TagViewModel>(res);
    }

    public List<ViewModels.Video.Tags> GetByCartoonId(int cartoonId)
    {
        return _cartoonTag.AsNoTracking().Include(x => x.Tag).Where(x => x.CartoonId == cartoonId).Select(x => new ViewModels.Video.Tags()
        {
            Id = x.Tag.Id,
            Name = x.Tag.Name
        }).ToList();
    }

    #region Private
    public string GenerateUniqueId()
    {
        var validationParameter = new Microsoft.Data.SqlClient.SqlParameter
        {
            ParameterName = "@IsValid",
            DbType = DbType.Boolean,
            Direction = ParameterDirection.Output
        };

        string uniqueId;

        // Draws six-character candidates until the IsValidSubjectUniqueId procedure reports one
        // valid through the reused @IsValid output parameter.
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
