/*
 * Manages user accounts against the database. Lookups go through the User set taken from the unit
 * of work, and password checks compare SHA-256 hashes from the security service. Most writes run
 * as raw SQL or stored procedures through the unit of work, while LastVisit and PasswordHash are
 * changed on tracked entities and saved with SaveChangesAsync. The current user's id comes from
 * the request's UserData claim, so GetCurrentUserId, CaptchaValidation and GetPagedUser need a
 * live HTTP context. Registration asks the database for a referrer code that no existing user
 * holds.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Recaptcha;
using PelteRia.ViewModels.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class UsersService : IUsersService
    {
        private readonly IOptionsSnapshot<SiteSettings> _siteSettings;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _uow;
        /// <summary>
        /// Taken from the unit of work once in the constructor, so every LINQ lookup here shares
        /// that unit of work's context and change tracking.
        /// </summary>
        private readonly DbSet<User> _users;
        private readonly ISecurityService _securityService;
        private readonly ISmsService _smsService;
        private readonly IHttpContextAccessor _contextAccessor;
        /// <summary>
        /// Named client "recaptcha" created once per service instance; the relative URL in
        /// CaptchaValidation resolves against this client's base address.
        /// </summary>
        private readonly HttpClient _httpClient;
        public UsersService(IOptionsSnapshot<SiteSettings> siteSettings,
            IHttpClientFactory httpClientFactory,
            IMapper mapper,
            IUnitOfWork uow,
            ISecurityService securityService,
            ISmsService smsService,
            IHttpContextAccessor contextAccessor)
        {
            _siteSettings = siteSettings;
            _httpClientFactory = httpClientFactory;
            _httpClient = httpClientFactory.CreateClient("recaptcha");
            _mapper = mapper;
            _uow = uow;
            _users = _uow.Set<User>();
            _securityService = securityService;
            _smsService = smsService;
            _contextAccessor = contextAccessor;
        }

        /// <summary>
        /// Returns null when no row has this Id; unlike FindUserByMobile it does not filter on
        /// IsActive.
        /// </summary>
        public async Task<User> FindUserAsync(int userId)
        {
            return await _users.FirstOrDefaultAsync(x => x.Id == userId);
        }

        /// <summary>
        /// Matches only active users, and runs synchronously.
        /// </summary>
        public User FindUserByMobile(string mobile)
        {
            return _users.FirstOrDefault(x => x.Mobile == mobile && x.IsActive);
        }

        /// <summary>
        /// The username is compared with Mobile, and the password is hashed before it is compared
        /// with the stored hash; inactive users can still match here.
        /// </summary>
        public async Task<User> FindUserAsync(string username, string password)
        {
            var passwordHash = _securityService.GetSha256Hash(password);
            return await _users.FirstOrDefaultAsync(x => x.Mobile == username && x.PasswordHash == passwordHash);
        }

        /// <summary>
        /// Limits writes to one every two minutes: if the last visit was at 10:00:00 and it is now
        /// 10:01:30, 90 seconds is under the offset and nothing is saved; at 10:02:00 the visit is
        /// written. Times use local DateTime.Now.
        /// </summary>
        public async Task UpdateUserLastActivityDateAsync(int userId)
        {
            User user = await FindUserAsync(userId);
            if (user.LastVisit != null)
            {
                TimeSpan offset = TimeSpan.FromMinutes(2);
                if (DateTime.Now.Subtract((DateTime)user.LastVisit) < offset)
                {
                    return;
                }
            }

            user.LastVisit = DateTime.Now;
            await _uow.SaveChangesAsync();
        }

        /// <summary>
        /// Reads ClaimTypes.UserData rather than a name claim and parses it as an int; returns 0
        /// when the claim is missing or blank, as on an anonymous request, and int.Parse throws on
        /// non-numeric text.
        /// </summary>
        public int GetCurrentUserId()
        {
            var claim = (_contextAccessor.HttpContext.User.Identity as ClaimsIdentity)?.FindFirst(ClaimTypes.UserData);
            string idText = claim?.Value;

            if (!String.IsNullOrWhiteSpace(idText))
                return int.Parse(idText);

            return 0;
        }

        /// <summary>
        /// With no UserData claim this looks up Id 0.
        /// </summary>
        public async Task<User> GetCurrentUserAsync()
        {
            var userId = this.GetCurrentUserId();
            return await FindUserAsync(userId);
        }

        /// <summary>
        /// Returns (success, message); on a hash mismatch nothing is changed. The save flushes
        /// every pending tracked change in the unit of work, not only the password.
        /// </summary>
        public async Task<(bool, string)> ChangePasswordAsync(User user, string currentPassword, string newPassword)
        {
            var currentPasswordHash = _securityService.GetSha256Hash(currentPassword);
            if (user.PasswordHash != currentPasswordHash)
            {
                return (false, "Current password is wrong.");
            }

            user.PasswordHash = _securityService.GetSha256Hash(newPassword);
            await _uow.SaveChangesAsync();
            return (true, string.Empty);
        }

        /// <summary>
        /// The arguments fill placeholders {0} to {5} by position, so their order must match the
        /// stored procedure's parameter list; a fresh referrer code is drawn before the call.
        /// </summary>
        public void Register(UserViewModel viewModel)
        {

            _uow.ExecuteSqlCommand("EXEC RegisterUser @Name = {0}, \n" +
                                                "@Mobile = {1}, \n" +
                                                "@BirthDate = {2}, \n" +
                                                "@Gender = {3},\n" +
                                                "@ReferrerCode = {4},\n" +
                                                "@NewReferrerCode = {5}",
                                                viewModel.Name, viewModel.Mobile, viewModel.BirthDate,
                                                viewModel.Gender, viewModel.ReferrerCode, GenerateReferrerCode());

        }

        /// <summary>
        /// Both branches ignore users with an ExitDate, which Delete sets; isAllUser only drops the
        /// IsActive requirement.
        /// </summary>
        public bool IsExistsUser(string mobile, bool isAllUser = false)
        {
            if (isAllUser)
                return _users.Any(x => x.Mobile == mobile && !x.ExitDate.HasValue);

            return _users.Any(x => x.Mobile == mobile && !x.ExitDate.HasValue && x.IsActive);
        }

        /// <summary>
        /// Rows come from the GetOperator procedure as Sp_GetOperator and are mapped with
        /// AutoMapper.
        /// </summary>
        public List<GetOperatorViewModel> GetOperatorList()
        {
            var sql = "exec GetOperator";
            var operators = _uow.Set<Sp_GetOperator>().FromSqlRaw(sql).ToList();

            return _mapper.Map<List<GetOperatorViewModel>>(operators);
        }

        public UserProfileViewModel GetProfile(int userId)
        {
            var sql = "exec GetProfile @UserId = {0}";
            // AsEnumerable moves FirstOrDefault to the client, since EF Core cannot compose
            // further SQL around an EXEC statement.
            var profile = _uow.Set<Sp_GetProfile>().FromSqlRaw(sql, userId).
                                                 AsEnumerable().
                                                 FirstOrDefault();

            return _mapper.Map<UserProfileViewModel>(profile);

        }

        /// <summary>
        /// Updates the row with raw SQL, so a User already tracked by this context keeps its old
        /// Name, BirthDate and Gender.
        /// </summary>
        public void EditProfile(EditUserViewModel viewModel)
        {

            _uow.ExecuteSqlCommand("UPDATE [dbo].[User]\n" +
                                    "SET [Name] = {0}\n" +
                                        ",[BirthDate] = {1}\n" +
                                        ",[Gender] = {2} \n" +
                                    "WHERE Id = {3}",
                                    viewModel.Name, viewModel.BirthDate, viewModel.Gender, viewModel.UserId);
        }

        /// <summary>
        /// Sends the secret, the token and the caller's IP to the siteverify endpoint and returns
        /// its success flag; a non-success status code gives false.
        /// </summary>
        public bool CaptchaValidation(string token)
        {
            // IOptionsSnapshot yields the settings as of the current request.
            reCAPTCHA setting = _siteSettings.Value.reCAPTCHA;
            var ip = _contextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();

            HttpResponseMessage recaptchaRes = _httpClient.GetAsync(
                $"recaptcha/api/siteverify?secret={setting.SecretKey}&response={token}&remoteip={ip}").Result;


            if (recaptchaRes.IsSuccessStatusCode)
            {
                var result = recaptchaRes.Content.ReadAsStringAsync().Result;
                // Case-insensitive matching lets the response's lower-case JSON names bind to the
                // view model.
                RecaptchaResponseViewModel recaptcha = JsonSerializer.Deserialize<RecaptchaResponseViewModel>(result,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                return recaptcha.success;
            }

            return false;
        }

        /// <summary>
        /// Makes two calls with identical filters: one for the total count, then one for the page
        /// rows.
        /// </summary>
        public PagedQueryResult<UserListViewModel> GetPagedUser(UserQueryViewModel viewModel)
        {
            PagedQueryResult<UserListViewModel> pagedQuery = new();

            #region Get Qty
            // Passed as the eighth argument so placeholder {7} binds to it; its Value is filled
            // only after the command runs.
            var qty = new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@Qty",
                DbType = DbType.Int32,
                Direction = ParameterDirection.Output
            };
            var getQtySql = "EXECUTE GetPagedUserCount @Name = {0}," +
                                                        "@Mobile = {1}," +
                                                        "@HasPlan = {2}," +
                                                        "@ExpireDateFrom = {3}," +
                                                        "@ExpireDateTo = {4}," +
                                                        "@RoleId = {5}," +
                                                        "@IsAdmin = {6}," +
                                                        "@Qty = {7} output";

            _uow.ExecuteSqlCommand(getQtySql, viewModel.Name, viewModel.Mobile, viewModel.HasPlan, viewModel.ExpireDateFrom,
                                                viewModel.ExpireDateTo, viewModel.RoleId,
                                                _contextAccessor.HttpContext.User.IsInRole("admin"),
                                                qty);

            // Read after execution, when the procedure has written @Qty.
            pagedQuery.TotalItems = (int)qty.Value;
            #endregion

            #region Get Data
            var sql = "EXECUTE GetPagedUser @Name = {0}," +
                                            "@Mobile = {1}," +
                                            "@HasPlan = {2}," +
                                            "@ExpireDateFrom = {3}," +
                                            "@ExpireDateTo = {4}," +
                                            "@RoleId = {5}," +
                                            "@IsAdmin = {6}," +
                                            "@Skip={7}," +
                                            "@Take={8}";

            var users = _uow.Set<Sp_GetPagedUser>().FromSqlRaw(sql, viewModel.Name, viewModel.Mobile,
                                                                                    viewModel.HasPlan, viewModel.ExpireDateFrom,
                                                                                    viewModel.ExpireDateTo, viewModel.RoleId,
                                                                                    _contextAccessor.HttpContext.User.IsInRole("admin"),
                                                                                    ((viewModel.Page - 1) * viewModel.PageSize),
                                                                                    viewModel.PageSize).ToList();
            pagedQuery.Items = _mapper.Map<List<UserListViewModel>>(users);
            #endregion

            return pagedQuery;

        }

        /// <summary>
        /// Same update as EditProfile, keyed by viewModel.Id; argument order must match {0} to {3}.
        /// </summary>
        public void Edit(UserListViewModel viewModel)
        {
            var sql = "UPDATE [User] SET Name = {0},\n" +
                                      "Gender = {1},\n" +
                                      "BirthDate = {2}\n" +
                            "WHERE Id = {3}";

            _uow.ExecuteSqlCommand(sql, viewModel.Name, viewModel.Gender, viewModel.BirthDate, viewModel.Id);
        }

        /// <summary>
        /// Soft delete: the row stays and gets an ExitDate, after which IsExistsUser no longer
        /// finds it.
        /// </summary>
        public void Delete(int id)
        {
            var sql = "UPDATE [User] SET ExitDate = {0}\n" +
                            "WHERE Id = {1}";

            _uow.ExecuteSqlCommand(sql, DateTime.Now, id);
        }

        /// <summary>
        /// Returns true when any user already holds the code, which is why GenerateReferrerCode
        /// treats true as a collision.
        /// </summary>
        public bool IsValidReferrerCode(string code)
        {
            return _users.Any(x => x.ReferrerCode == code);
        }

        /// <summary>
        /// Draws random codes until one is unused; each attempt is a database query, and there is
        /// no cap on attempts.
        /// </summary>
        public string GenerateReferrerCode()
        {
            string code;
            do
            {
                code = Utilities.ExtensionMethods.GenerateReferrerCode();
            } while (IsValidReferrerCode(code));

            return code;
        }

        /// <summary>
        /// Loads the users the GetUnCompletedRegister procedure returns and sends each one an SMS
        /// built from one shared template.
        /// </summary>
        public async Task SendUnCompletedRegisterNotify()
        {
            var unCompletedUsers = await _uow.Set<Sp_GetUnCompletedRegister>()
                                          .FromSqlRaw("exec GetUnCompletedRegister")
                                          .ToListAsync();

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("سایت نمونه");
            // The {0} placeholder is filled with each user's name through string.Format below.
            sb.AppendLine("{0} عزیز");
            sb.AppendLine("ثبت نام شما در سایت نمونه تکمیل نشده است.");
            sb.AppendLine("جهت جلوگیری از حذف اطلاعات خود، از طریق لینک زیر ثبت نام خود را کامل کنید:");
            // Append rather than AppendLine, so the message ends without a trailing newline.
            sb.Append("shortlink.example/Reg");

            string template = sb.ToString();

            foreach (var item in unCompletedUsers)
            {
                // Sends and marks users one at a time; an exception from a send stops the loop
                // before that user's RegisterReminderTime is set.
                await _smsService.SendMessageAsync(item.Mobile, string.Format(template, item.Name));

                // Marks only inactive rows with that mobile.
                await _uow.ExecuteSqlCommandAsync("UPDATE [User] SET RegisterReminderTime = {0} \n" +
                                              "WHERE Mobile = {1} AND IsActive = 0",
                                                1, item.Mobile);
            }

        }

        /// <summary>
        /// Lists users without tracking, ordered by Name, whatever their IsActive or ExitDate; page
        /// 2 with pageSize 50 skips 50 rows. Name is trimmed inside the projection.
        /// </summary>
        public async Task<List<SatraUserDto>> SatraGetUser(int page, int pageSize)
        {
            return await _users.AsNoTracking()
                               .OrderBy(x => x.Name)
                               .Skip((page - 1) * pageSize)
                               .Take(pageSize)
                               .Select(x => new SatraUserDto
                               {
                                   Mobile = x.Mobile,
                                   Name = x.Name.Trim()
                               })
                               .ToListAsync();
        }

    }
}
