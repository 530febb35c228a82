/*
 * Manages cartoon records for an admin side and a public front end. It creates and edits cartoons
 * with their subject, age, tag and watermark links, saves uploaded base64 images as files under
 * the web root, toggles activity, and lists or pages cartoons. Writes run inside
 * _uow.ExecuteInTransaction and mix EF Core change tracking with raw SQL commands. Add saves the
 * cartoon first so its generated Id can go to the VOD service, which creates a channel, and then
 * saves again. Many reads and per-user actions call stored procedures, with output SqlParameters
 * carrying back counts, flags or averages, and take the user id from the current HTTP context
 * identity.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Age;
using PelteRia.ViewModels.Cartoon;
using SixLabors.ImageSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PelteRia.ViewModels.Language;
using PelteRia.ViewModels.Tag;
using PelteRia.ViewModels.Watermark;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Microsoft.Extensions.Configuration;
using Age = PelteRia.Entities.Model.Age;

namespace PelteRia.Services.Implementaions
{
    /// <summary>
    /// Each public method works through the one unit of work, so the DbSet fields, raw SQL commands
    /// and SaveChanges calls all act on the same context.
    /// </summary>
    public class CartoonService : ICartoonService
    {
        #region Constructor
        /// <summary>
        /// Used to read the current user's id for bookmarks, ratings, viewer logs and per-user
        /// queries; those calls need an active HTTP context.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
        /// <summary>
        /// Supplies WebRootPath, under which SaveImage writes cover and background images.
        /// </summary>
        private readonly IWebHostEnvironment _env;
        private readonly IUnitOfWork _uow;
        private readonly ITagService _tagService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Creates the VOD channel for a new cartoon and returns the watermarks applied to a
        /// channel.
        /// </summary>
        private readonly IVodService _vodService;
        /// <summary>
        /// These DbSet fields are taken from the unit of work in the constructor, so queries
        /// through them are tracked by the same context that _uow.SaveChanges saves.
        /// </summary>
        private readonly DbSet<Cartoon> _cartoon;
        private readonly DbSet<WaterMark> _waterMark;
        private readonly DbSet<Video> _video;
        private readonly DbSet<BookmarkCartoon> _bookmarkCartoon;
        private readonly DbSet<Age> _age;
        private readonly DbSet<Subject> _subject;
        private readonly DbSet<Language> _language;
        public CartoonService(IHttpContextAccessor httpContextAccessor,
                              IOptionsSnapshot<SiteSettings> siteSetting,
                              IWebHostEnvironment env,
                              IUnitOfWork uow,
                              ITagService tagService,
                              IMapper mapper,
                              IVodService vodService)
        {
            _httpContextAccessor = httpContextAccessor;
            _siteSetting = siteSetting;
            _env = env;
            _uow = uow;
            _tagService = tagService;
            _cartoon = _uow.Set<Cartoon>();
            _waterMark = _uow.Set<WaterMark>();
            _video = _uow.Set<Video>();
            _bookmarkCartoon = _uow.Set<BookmarkCartoon>();
            _age = _uow.Set<Age>();
            _subject = _uow.Set<Subject>();
            _language = _uow.Set<Language>();
            _mapper = mapper;
            _vodService = vodService;
        }
        #endregion
        /// <summary>
        /// Title, Description and OrigName are trimmed, so they must be non-null, and the Subject,
        /// Age and Tag collections are enumerated, so they must be non-null too; an empty
        /// collection just adds no links.
        /// </summary>
        public void Add(CartoonViewModel viewModel)
        {
            _uow.ExecuteInTransaction(() =>
            {
                // AcChannelId starts as a fresh Guid and is replaced after the first save with the
                // channel id the VOD service returns; image fields stay null when no image string
                // is sent.
                var entity = new Cartoon
                {
                    IsActive = viewModel.IsActive,
                    LanguageId = viewModel.LanguageId,
                    ProducerId = viewModel.ProducerId,
                    ReleaseDate = viewModel.ReleaseDate,
                    Title = viewModel.Title.Trim(),
                    AvgEpisodeTime = viewModel.AvgEpisodeTime,
                    CoverImagePath = !string.IsNullOrEmpty(viewModel.Image) ? SaveImage(viewModel.Image) : null,
                    AcChannelId = Guid.NewGuid(),
                    CreateDate = DateTime.Now,
                    IsMovie = viewModel.IsMovie,
                    Description = viewModel.Description.Trim(),
                    UniqueId = GenerateCartoonUniqueId(),
                    OrigName = viewModel.OrigName.Trim(),
                    BgImage = (!string.IsNullOrEmpty(viewModel.BgImage) ? SaveImage(viewModel.BgImage) : null)
                };
                // Link rows carry only the ids from the view model, so sending the same subject or
                // age id twice adds two link rows.
                foreach (var subject in viewModel.Subject)
                {
                    entity.CartoonSubject.Add(new CartoonSubject
                    {
                        SubjectId = subject.Id,
                        CreateDate = DateTime.Now
                    });
                }

                foreach (var age in viewModel.Age)
                {
                    entity.CartoonAge.Add(new CartoonAge
                    {
                        AgeId = age.Id,
                        CreateDate = DateTime.Now,
                    });
                }
                // A tag with Id 0 is a name typed by the user. It is looked up by its trimmed name
                // so an existing tag is reused. Example: for the name "Fun " with a stored tag
                // "Fun" of Id 9, a link with TagId 9 is added; with no stored match, a new Tag
                // named "Fun" is created with the link.
                if (viewModel.Tag.Any(x => x.Id == 0))
                {
                    foreach (var item in viewModel.Tag.Where(x => x.Id == 0).Select(x => x.Name).ToList())
                    {
                        var existingTag = _tagService.GetByName(item.Trim());
                        if (existingTag != null)
                        {
                            entity.CartoonTag.Add(new CartoonTag
                            {
                                TagId = existingTag.Id,
                                CreateDate = DateTime.Now
                            });
                        }
                        else
                        {
                            entity.CartoonTag.Add(new CartoonTag
                            {
                                Tag = new Entities.Model.Tag
                                {
                                    Name = item.Trim(),
                                    CreateDate = DateTime.Now,
                                    UniqueId = _tagService.GenerateUniqueId(),
                                },
                                CreateDate = DateTime.Now
                            });

                        }
                        _uow.SaveChanges();
                    }
                }
                // Tags that already carry an Id are linked directly by that Id, with no lookup.
                foreach (var item in viewModel.Tag.Where(x => x.Id != 0).Select(x => x.Id).ToList())
                {
                    entity.CartoonTag.Add(new CartoonTag
                    {
                        TagId = item,
                        CreateDate = DateTime.Now
                    });
                }

                // The cartoon must be saved before CreateChannel is called, because saving is what
                // gives entity.Id its generated value; the result of CreateChannel must parse as a
                // Guid or Guid.Parse throws.
                _cartoon.Add(entity);
                _uow.SaveChanges();
                entity.AcChannelId = Guid.Parse(_vodService.CreateChannel(entity.Id));
                // Each watermark the VOD service returns for the channel becomes a WaterMark row.
                // Only the one whose Title equals DefaultWatermark is marked default, but every
                // row gets the chosen position.
                if (viewModel.IsWaterMark)
                {
                    _vodService.AddWaterMark(entity.AcChannelId.ToString()).ForEach(x =>
                    {
                        entity.WaterMark.Add(new WaterMark
                        {
                            UniqueId = x.Id,
                            Name = x.Title,
                            IsDefault = x.Title == viewModel.DefaultWatermark,
                            DefaultPosition = viewModel.WatermarkPosition
                        });
                    });
                }
                // This second save stores the channel id from the VOD service and any watermark
                // rows.
                _uow.SaveChanges();
            });
        }
        /// <summary>
        /// Accepts bare base64 or a data URL: everything up to and including the first comma is
        /// dropped. Example: "data:image/png;base64,AAAA" decodes "AAAA"; with no comma, IndexOf
        /// gives -1, so Substring(0) keeps the whole string. Bad base64 makes Convert throw a
        /// FormatException, and unreadable image data makes Image.Load throw.
        /// </summary>
        private string SaveImage(string base64)
        {
            string webRoot = _env.WebRootPath;
            string relativeDir = "/images/cover";
            byte[] bytes = Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));
            // A new Guid name means repeated uploads never overwrite each other. ImageSharp picks
            // the encoder from the ".jpg" extension, so the file is re-encoded as JPEG.
            var imageName = $"/{Guid.NewGuid()}.jpg";

            if (!Directory.Exists(webRoot + relativeDir))
            {
                Directory.CreateDirectory(webRoot + relativeDir);
            }
            using (MemoryStream ms = new MemoryStream(bytes))
            using (var image = Image.Load(ms))
            {
                image.Save(webRoot + relativeDir + imageName);
            }
            // The web-root-relative path, such as "/images/cover/<guid>.jpg", is what gets stored
            // on the cartoon.
            return relativeDir + imageName;
        }
        /// <summary>
        /// Admin listing, newest first, with an optional language filter and a title substring
        /// filter. Page is 1-based.
        /// </summary>
        public PagedQueryResult<CartoonViewModel> GetPagedCartoon(CartoonQueryViewModel viewModel)
        {
            var result = new PagedQueryResult<CartoonViewModel>();

            IQueryable<Cartoon> query = _cartoon.AsNoTracking()
                .Include(x => x.Language)
                .Include(x => x.Video)
                .Include(x => x.Season)
                .OrderByDescending(x => x.CreateDate)
                .AsQueryable();
            if (viewModel.LanguageId != null)
            {
                query = query.Where(x => x.LanguageId == viewModel.LanguageId);
            }
            if (!string.IsNullOrEmpty(viewModel.Title))
            {
                query = query.Where(x => x.Title.Contains(viewModel.Title));
            }
            // Example: Page 3 with PageSize 10 skips 20 rows and takes 10. Nothing runs in the
            // database until Count and ToList below.
            var pageQuery = query.Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize);

            // Counted on the filtered query before Skip and Take, so TotalItems is the full number
            // of matches, not the size of the page.
            result.TotalItems = query.Count();
            // VideoQty counts only active videos, and SeasonQty counts only seasons without an
            // ExitDate.
            result.Items = pageQuery.Select(x => new CartoonViewModel()
            {
                Id = x.Id,
                Title = x.Title,
                Language = x.Language.Name,
                CreateDate = x.CreateDate,
                IsActive = x.IsActive,
                UniqueId = x.UniqueId,
                CoverImagePath = x.CoverImagePath,
                VideoQty = x.Video.Count(x => x.IsActive),
                SeasonQty = x.Season.Where(x => !x.ExitDate.HasValue).Count()
            }).ToList();
            return result;
        }
        /// <summary>
        /// Counts every cartoon, active or not.
        /// </summary>
        public async Task<int> Count()
        {
            return await _cartoon.AsNoTracking().CountAsync();
        }
        /// <summary>
        /// Returns id and title pairs, highest Id first; a null or empty name returns every
        /// cartoon.
        /// </summary>
        public async Task<List<CartoonViewModel>> Get(string name = null)
        {
            var query = _cartoon.AsNoTracking().OrderByDescending(x => x.Id).AsQueryable();
            if (!string.IsNullOrEmpty(name))
            {
                query = query.Where(x => x.Title.Contains(name));
            }
            return await query.Select(x => new CartoonViewModel
            {
                Id = x.Id,
                Title = x.Title,
            }).ToListAsync();
        }
        /// <summary>
        /// The {0} and {1} placeholders in FromSqlRaw are sent as database parameters. EF cannot
        /// compose further SQL over an EXEC, so AsEnumerable makes FirstOrDefault run in memory on
        /// the procedure's rows.
        /// </summary>
        public CartoonViewModel GetById(int id)
        {
            string sql = @"EXEC GetCartoonById @IsAdmin = {0}, @Id = {1}";
            var result = _uow.Set<Sp_GetAdminCartoonById>().FromSqlRaw(sql, true, id).AsEnumerable().FirstOrDefault();
            return _mapper.Map<CartoonViewModel>(result);
        }
        /// <summary>
        /// Replaces the age, subject and tag links wholesale. Raw DELETEs remove every existing
        /// link row for the cartoon, and the lists in the view model are then added again inside
        /// the same ExecuteInTransaction call.
        /// </summary>
        public void Edit(CartoonViewModel viewModel)
        {
            _uow.ExecuteInTransaction(() =>
            {
                _uow.ExecuteSqlCommand("DELETE CartoonAge WHERE CartoonId = {0}", viewModel.Id);
                _uow.ExecuteSqlCommand("DELETE CartoonSubject WHERE CartoonId = {0}", viewModel.Id);
                _uow.ExecuteSqlCommand("DELETE CartoonTag WHERE CartoonId = {0}", viewModel.Id);

                // Loaded with tracking, so the property changes below are written by the final
                // SaveChanges.
                var cartoon = _cartoon.FirstOrDefault(x => x.Id == viewModel.Id);
                cartoon.IsActive = viewModel.IsActive;
                cartoon.LanguageId = viewModel.LanguageId;
                cartoon.ProducerId = viewModel.ProducerId;
                cartoon.ReleaseDate = viewModel.ReleaseDate;
                cartoon.IsMovie = viewModel.IsMovie;
                cartoon.OrigName = viewModel.OrigName.Trim();
                cartoon.Title = viewModel.Title.Trim();
                // The image field may hold the stored path sent back unchanged, in which case no
                // new file is written. Any other non-empty value is treated as base64 and saved as
                // a new file, and an empty value keeps the current image.
                if (!string.IsNullOrEmpty(viewModel.Image) && cartoon.CoverImagePath != viewModel.Image)
                {
                    cartoon.CoverImagePath = SaveImage(viewModel.Image);
                }
                if (!string.IsNullOrEmpty(viewModel.BgImage) && cartoon.BgImage != viewModel.BgImage)
                {
                    cartoon.BgImage = SaveImage(viewModel.BgImage);
                }
                cartoon.AvgEpisodeTime = viewModel.AvgEpisodeTime;
                cartoon.Description = viewModel.Description.Trim();

                foreach (var subject in viewModel.Subject)
                {
                    cartoon.CartoonSubject.Add(new CartoonSubject
                    {
                        SubjectId = subject.Id,
                        CreateDate = DateTime.Now
                    });
                }

                foreach (var age in viewModel.Age)
                {
                    cartoon.CartoonAge.Add(new CartoonAge
                    {
                        AgeId = age.Id,
                        CreateDate = DateTime.Now,
                    });
                }
                // New tag names are matched or created exactly as in Add.
                if (viewModel.Tag.Any(x => x.Id == 0))
                {
                    foreach (var item in viewModel.Tag.Where(x => x.Id == 0).Select(x => x.Name).ToList())
                    {
                        var existingTag = _tagService.GetByName(item.Trim());
                        if (existingTag != null)
                        {
                            cartoon.CartoonTag.Add(new CartoonTag
                            {
                                TagId = existingTag.Id,
                                CreateDate = DateTime.Now
                            });
                        }
                        else
                        {
                            cartoon.CartoonTag.Add(new CartoonTag
                            {
                                Tag = new Entities.Model.Tag
                                {
                                    Name = item.Trim(),
                                    CreateDate = DateTime.Now,
                                    UniqueId = _tagService.GenerateUniqueId(),
                                },
                                CreateDate = DateTime.Now
                            });

                        }
                        _uow.SaveChanges();
                    }
                }
                foreach (var item in viewModel.Tag.Where(x => x.Id != 0).Select(x => x.Id).ToList())
                {
                    cartoon.CartoonTag.Add(new CartoonTag
                    {
                        TagId = item,
                        CreateDate = DateTime.Now
                    });
                }

                // Existing watermark rows for the cartoon are marked deleted in both branches.
                // When watermarks are requested, new rows come from the VOD service for the
                // existing channel, and only the default one gets a position while the others get
                // null.
                if (viewModel.IsWaterMark)
                {
                    _uow.ExecuteSqlCommand("UPDATE WaterMark SET DeleteDate = {0} WHERE CartoonId = {1}", DateTime.Now, viewModel.Id);
                    _vodService.AddWaterMark(cartoon.AcChannelId.ToString()).ForEach(x =>
                    {
                        cartoon.WaterMark.Add(new WaterMark
                        {
                            Name = x.Title,
                            UniqueId = x.Id,
                            IsDefault = x.Title == viewModel.DefaultWatermark,
                            DefaultPosition = (x.Title == viewModel.DefaultWatermark ? viewModel.WatermarkPosition : null)
                        });
                    });

                }
                else
                {
                    _uow.ExecuteSqlCommand("UPDATE WaterMark SET DeleteDate = {0} WHERE CartoonId = {1}", DateTime.Now, viewModel.Id);
                }
                _uow.SaveChanges();
            });
        }
        /// <summary>
        /// Flips IsActive, so calling it twice restores the first state.
        /// </summary>
        public void SetStatus(int id)
        {
            var cartoon = _cartoon.FirstOrDefault(x => x.Id == id);
            cartoon.IsActive = !cartoon.IsActive;
            _uow.SaveChanges();
        }
        /// <summary>
        /// Returns only watermark rows without a DeleteDate, exposing the stored UniqueId as the
        /// view model Id.
        /// </summary>
        public List<WatermarkViewModel> GetWatermarkByCartoonId(int cartoonId)
        {
            return _waterMark.AsTracking().Where(x => x.CartoonId == cartoonId && !x.DeleteDate.HasValue).Select(x => new WatermarkViewModel
            {
                Id = x.UniqueId,
                Title = x.Name
            }).ToList();
        }
        /// <summary>
        /// Resolves the video's cartoon first, then returns that cartoon's watermark rows that have
        /// no DeleteDate.
        /// </summary>
        public List<WatermarkViewModel> GetWatermarkByVideoId(int videoId)
        {
            var video = _video.AsTracking().FirstOrDefault(x => x.Id == videoId);
            return _waterMark.AsTracking().Where(x => x.CartoonId == video.CartoonId && !x.DeleteDate.HasValue).Select(x => new WatermarkViewModel
            {
                Id = x.UniqueId,
                Title = x.Name
            }).ToList();
        }
        /// <summary>
        /// Returns the ten newest active cartoons. VisitCount sums the visit counts of active
        /// videos only, and a null IsMovie is shown as false.
        /// </summary>
        public List<NewestCartoonViewModel> GetNewest()
        {
            var query = _cartoon.AsNoTracking()
                .Include(x => x.Video)
                .Include(x => x.Language)
                .Where(x => x.IsActive)
                .OrderByDescending(x => x.CreateDate)
                .Take(10);
            return query.Select(x => new NewestCartoonViewModel()
            {
                Id = x.UniqueId,
                Title = x.Title,
                Description = x.Description,
                CoverImagePath = x.CoverImagePath,
                IsMovie = x.IsMovie ?? false,
                VisitCount = x.Video.Where(c => c.IsActive).Sum(c => c.VisitCount),
                Language = x.Language.Name,
                OrigName = x.OrigName,
                Rate = new Rates
                {
                    Rate = x.RateCartoon.Where(x => !x.ExitDate.HasValue).Average(x => (decimal?)x.Rate) ?? 0,
                    Qty = x.RateCartoon.Where(x => !x.ExitDate.HasValue).Count()
                },
                TotalEpisode = x.Video.Where(x => x.IsActive).Count(),
                TotalSeason = x.Season.Where(x => x.IsActive && !x.ExitDate.HasValue).Count()
            }).ToList();
        }
        public bool UpdateBookmark(string cartoonId)
        {
            // EF Core keeps a DbParameter passed as a raw SQL argument as it is, so its Output
            // direction is kept and Value is filled once the command has run.
            var res = new SqlParameter()
            {
                ParameterName = "@Status",
                DbType = System.Data.DbType.Boolean,
                Direction = System.Data.ParameterDirection.Output
            };
            _uow.ExecuteSqlCommand("EXEC UpdateCartoonBookmark @UniqueId = {0}, @UserId = {1}, @Status = {2} output", cartoonId, _httpContextAccessor.HttpContext.User.Identity.GetUserId(), res);
            return (bool)res.Value;
        }
        public decimal UpdateRate(string cartoonId, decimal rate)
        {
            var res = new SqlParameter()
            {
                ParameterName = "@AvgRate",
                SqlDbType = SqlDbType.Decimal,
                Precision = 10,
                Scale = 2,
                Direction = ParameterDirection.Output
            };
            _uow.ExecuteSqlCommand("EXEC UpdateRateCartoon @UniqueId = {0}, @UserId = {1}, @Rate = {2},@AvgRate = {3} output", cartoonId, _httpContextAccessor.HttpContext.User.Identity.GetUserId(), rate, res);
            return (decimal)res.Value;
        }
        private string GenerateCartoonUniqueId()
        {
            var isValid = new SqlParameter()
            {
                ParameterName = "@IsValid",
                DbType = DbType.Boolean,
                Direction = ParameterDirection.Output
            };
            string uuid;
            do
            {
                uuid = ExtensionMethods.GenerateRandonUniqueId(6);
                _uow.ExecuteSqlCommand("EXEC IsValidCartoonUniqueId @UniqueId = {0}, @IsValid = {1} output", uuid, isValid);
            } while (!(bool)(isValid.Value));
            return uuid;
        }
        public ActiveCartoonViewModel GetActiveById(string id)
        {
            // userId stays null for anonymous visitors and is passed to the procedure like that,
            // so the same call serves both signed-in and anonymous users.
            int? userId = null;
            if (_httpContextAccessor.HttpContext.User.Identity.IsAuthenticated)
            {
                userId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();
            }
            string sql = "EXEC GetCartoonById @UniqueId = {0},@UserId = {1}";
            var result = _uow.Set<Sp_GetCartoonById>().FromSqlRaw(sql, id, userId).AsNoTracking().AsEnumerable().FirstOrDefault();
            return _mapper.Map<ActiveCartoonViewModel>(result);

        }


        public PagedCartoonViewModel GetFrontPagedCartoon(CartoonQueryViewModel queryModel)
        {
            string sql = @"EXEC GetPagedCartoon @Title = {0}, 
                                               @SubjectId = {1}, 
                                               @AgeId = {2}, 
                                               @IsMovie = {3},
                                               @LanguageId = {4},
                                               @Skip = {5}, 
                                               @Take = {6}, 
                                               @Qty = {7} output";

            var result = new PagedCartoonViewModel();
            var qty = new SqlParameter()
            {
                ParameterName = "@Qty",
                DbType = System.Data.DbType.Int32,
                Direction = System.Data.ParameterDirection.Output
            };
            // Empty SubjectId or AgeId strings are sent as null rather than "". Title, IsMovie and
            // LanguageId are passed as they are.
            var cartoons = _uow.Set<Sp_GetPagedCartoon>().FromSqlRaw(sql, queryModel.Title,
                                                                         !string.IsNullOrEmpty(queryModel.SubjectId) ? queryModel.SubjectId : null,
                                                                        !string.IsNullOrEmpty(queryModel.AgeId) ? queryModel.AgeId : null,
                                                                        queryModel.IsMovie,
                                                                        queryModel.LanguageId,
                                                                        (queryModel.Page - 1) * queryModel.PageSize,
                                                                        queryModel.PageSize,
                                                                        qty).ToList();
            result.Cartoons = _mapper.Map<List<CartoonRelatedViewModel>>(cartoons);
            // Output values only arrive after the command has run and its rows have been read, so
            // qty.Value is read after ToList.
            result.CartoonQty = (int)qty.Value;
            // Lists up to 100 ages that have at least one cartoon link without an ExitDate. SQL
            // Server requires ORDER BY columns to appear in a DISTINCT select list, so Age.Id
            // stays in the inner query while the outer query returns only UniqueId and Name.
            result.Ages = _age.FromSqlRaw(@"SELECT TOP(100) UniqueId,Name FROM
                                           (SELECT DISTINCT Age.Id,Age.UniqueId,Age.Name FROM Age INNER JOIN 
                                                    CartoonAge ON CartoonAge.AgeId = Age.Id 
                                                    WHERE CartoonAge.ExitDate IS NULL) tbl
                                                    ORDER BY tbl.Id")
                .Select(x => new AgeDto
                {
                    Id = x.UniqueId,
                    Name = x.Name
                }).ToList();
            // Lists up to 100 subjects with at least one cartoon link without an ExitDate, ordered
            // by name.
            result.Subjects = _subject.FromSqlRaw(@"SELECT DISTINCT TOP(100) Subject.UniqueId,Subject.Name FROM Subject INNER JOIN 
                                                    CartoonSubject ON CartoonSubject.SubjectId = Subject.Id 
                                                    WHERE CartoonSubject.ExitDate IS NULL
                                                    ORDER BY Subject.Name")
                 .Select(x => new SubjectDto
                 {
                     Id = x.UniqueId,
                     Name = x.Name

                 }).ToList();
            // Lists up to 100 languages used by at least one active cartoon, ordered by name.
            result.Languages = _language.FromSqlRaw(@"SELECT DISTINCT TOP(100) Language.Id,Language.Name FROM Language INNER JOIN 
                                                    Cartoon ON  LanguageId = Language.Id 
                                                    WHERE Cartoon.IsActive = 1
                                                    ORDER BY Language.Name")
                 .Select(x => new LanguageViewModel
                 {
                     Id = x.Id,
                     Name = x.Name

                 }).ToList();
            result.PageSize = queryModel.PageSize;
            return result;
        }

        /// <summary>
        /// Records a view with the cartoon's unique id and the current user's id.
        /// </summary>
        public async Task LogViewer(string uniqueId)
        {
            await _uow.ExecuteSqlCommandAsync("EXEC InsertViewerLog @CartoonId = {0},@UserId = {1}", uniqueId, _httpContextAccessor.HttpContext.User.Identity.GetUserId());
        }
        /// <summary>
        /// Compares titles after trimming and removing spaces and zero-width non-joiners (U+200C),
        /// so "My  Show" matches "MyShow"; case handling follows the database collation. Passing an
        /// id leaves that cartoon out, so an edit does not clash with its own title.
        /// </summary>
        public bool IsExists(string title, int? id = null)
        {
            if (id.HasValue)
                return _cartoon.Any(x => x.Title.Trim().Replace(" ", "").Replace("\u200C", "") == title.Trim().Replace(" ", "").Replace("\u200C", "") && x.Id != id.Value);
            return _cartoon.Any(x => x.Title.Trim().Replace(" ", "").Replace("\u200C", "") == title.Trim().Replace(" ", "").Replace("\u200C", ""));
        }

        /// <summary>
        /// Pages the current user's bookmarks that have no ExitDate and point to active cartoons,
        /// ordered by title. With the default pageSize of 12, page 2 skips 12 rows.
        /// </summary>
        public CartoonBookmarkPagedViewModel GetPagedCartoonBookmark(int page, int pageSize = 12)
        {
            var result = new CartoonBookmarkPagedViewModel();
            var query = _bookmarkCartoon.AsNoTracking()
                .Include(x => x.Cartoon)
                .Include(x => x.Cartoon.Language)
                .Include(x => x.Cartoon.Video)
                .Include(x => x.Cartoon.Season)
                .Include(x => x.Cartoon.RateCartoon)
                .Where(x => x.Cartoon.IsActive && !x.ExitDate.HasValue && x.UserId == _httpContextAccessor.HttpContext.User.Identity.GetUserId())
                .OrderBy(x => x.Cartoon.Title)
                .AsQueryable();
            // The total is counted before paging, so CartoonQty covers every matching bookmark and
            // not just the current page.
            result.CartoonQty = query.Count();
            var pageQuery = query.Skip((page - 1) * pageSize).Take(pageSize);
            result.CartoonBookmarks = pageQuery.Select(x => new CartoonBookmarkViewModel
            {
                Id = x.Cartoon.UniqueId,
                Title = x.Cartoon.Title,
                CoverImagePath = x.Cartoon.CoverImagePath,
                IsMovie = x.Cartoon.IsMovie ?? false,
                Language = x.Cartoon.Language.Name,
                Rate = new Rates
                {
                    Rate = x.Cartoon.RateCartoon.Where(x => !x.ExitDate.HasValue).Average(x => (decimal?)x.Rate) ?? 0,
                    Qty = x.Cartoon.RateCartoon.Where(x => !x.ExitDate.HasValue).Count()
                },
                TotalEpisode = x.Cartoon.Video.Where(x => x.IsActive).Count(),
                TotalSeason = x.Cartoon.Season.Where(x => x.IsActive && !x.ExitDate.HasValue).Count(),
                OrigName = x.Cartoon.OrigName
            }).ToList();
            result.PageSize = pageSize;
            return result;
        }

    }
}
