/*
 * Drives phone-number sign-up and sign-in by one-time SMS code, then issues JWT access and refresh
 * tokens and serves the caller's profile. Every anonymous action first pads the mobile number to
 * at least 11 digits and validates it as an Iranian mobile. It then checks an in-memory counter
 * keyed by endpoint bucket, client IP and number. Register, login and resend end the same way: a
 * code from the mobile token service is stored against the number, sent by SMS, and the code
 * lifetime in seconds is returned. Verify checks that code, sends referral messages for any plan
 * ids it reports, and issues and records tokens for an active user.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Account;
using PelteRia.ViewModels.User;
using DNTPersianUtils.Core;

namespace PelteRia.ClientApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AccountController : ControllerBase
    {
        private readonly IUnitOfWork _uow;
        private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
        private readonly ISmsService _smsService;
        private readonly ITokenStoreService _tokenStoreService;
        private readonly ITokenFactoryService _tokenFactoryService;
        private readonly IUsersService _usersService;
        private readonly IPlanService _planService;
        private readonly IMobileTokenService _mobileTokenService;
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        /// Length of each counting window; every hit rewrites the entry with this span from now, so
        /// a counter clears only after a full minute with no requests on its key.
        /// </summary>
        private static readonly TimeSpan _rateLimitWindow = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Requests allowed per bucket from one IP address within the window; the sixth makes Count
        /// return true.
        /// </summary>
        private const int _rateLimitCount = 5;
        /// <summary>
        /// Requests allowed per bucket for one mobile number within the window, checked on top of
        /// the IP limit; the fourth is rejected.
        /// </summary>
        private const int _rateLimitPerMobileCount = 3;

        public AccountController(IUnitOfWork uow, IOptionsSnapshot<SiteSettings> siteSetting,
            ISmsService smsService, ITokenStoreService tokenStoreService,
            ITokenFactoryService tokenFactoryService, IUsersService usersService, IPlanService planService,
            IMobileTokenService mobileTokenService, IMemoryCache memoryCache)
        {
            _uow = uow;
            _siteSetting = siteSetting;
            _smsService = smsService;
            _tokenStoreService = tokenStoreService;
            _tokenFactoryService = tokenFactoryService;
            _usersService = usersService;
            _planService = planService;
            _mobileTokenService = mobileTokenService;
            _memoryCache = memoryCache;
        }

        [Route("user/register")]
        [HttpPost]
        public async Task<ActionResult> PostRegister([FromBody] UserViewModel viewModel)
        {
            // Rejects anything Int64 cannot parse, so letters or empty input stop here before the
            // padding step below.
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره موبایل وارد شده نامعتبر است."));
            // Reparses and pads to at least 11 digits, so a 10-digit input like 9121234567 becomes
            // 09121234567 and the checks, counters and SMS below all use one form of the number.
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            // Validation runs on the padded form, so a number sent without its leading zero can
            // still pass.
            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره موبایل وارد شده نامعتبر است."));

            // Counting happens after validation, so malformed numbers never use up quota; the web
            // and mobile register routes share the "register" bucket.
            if (IsRateLimitExceeded("register", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            // The code is created before the existence check because both branches below store and
            // send it.
            var token = _mobileTokenService.CreateToken();

            // A number already on record gets a fresh code and 200 instead of an error, so
            // registering again acts like a login request; the referrer code is not looked at on
            // this path.
            if (_usersService.IsExistsUser(viewModel.Mobile))
            {
                _mobileTokenService.StoreToken(viewModel.Mobile, token);
                await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
                return Ok(new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
            }

            // A null or empty referrer code is allowed; only a non-empty one is checked.
            if (!String.IsNullOrEmpty(viewModel.ReferrerCode) && !_usersService.IsValidReferrerCode(viewModel.ReferrerCode))
            {
                return BadRequest(new ApiResult<string>("کد معرف نامعتبر می باشد."));
            }

            // Registration comes before the code is stored and sent; verification later looks up
            // the user this creates by the same padded number.
            _usersService.Register(viewModel);
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            // 201 with the code lifetime in seconds; with MobileTokenExpireMinutes set to 2 the
            // body carries 120.
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        /// <summary>
        /// Same flow as PostRegister under a separate route, counted in the same rate-limit bucket.
        /// </summary>
        [Route("mobile/user/register")]
        [HttpPost]
        public async Task<ActionResult> PostMobileRegister([FromBody] UserViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره موبایل وارد شده نامعتبر است."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره موبایل وارد شده نامعتبر است."));

            if (IsRateLimitExceeded("register", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            var token = _mobileTokenService.CreateToken();

            if (_usersService.IsExistsUser(viewModel.Mobile))
            {
                _mobileTokenService.StoreToken(viewModel.Mobile, token);
                await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
                return Ok(new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
            }

            if (!String.IsNullOrEmpty(viewModel.ReferrerCode) && !_usersService.IsValidReferrerCode(viewModel.ReferrerCode))
            {
                return BadRequest(new ApiResult<string>("کد معرف نامعتبر می باشد."));
            }

            _usersService.Register(viewModel);
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        [Route("user/login")]
        [HttpPost]
        public async Task<ActionResult> PostLogin([FromBody] ClientLoginViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            // Login and resend use different buckets, so each has its own per-IP and per-number
            // quota within the same minute.
            if (IsRateLimitExceeded("login", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            // Unknown numbers get the custom status 432, which sets them apart from the 400
            // returned for a malformed number.
            if (!_usersService.IsExistsUser(viewModel.Mobile))
                return StatusCode(432, new ApiResult<string>("کاربری با این مشخصات وجود ندارد."));

            // While an earlier code is still active no new SMS is sent; the 200 carries the
            // remaining time from IsActiveToken instead of the full lifetime.
            var (hasToken, expireTime) = _mobileTokenService.IsActiveToken(viewModel.Mobile);
            if (hasToken)
                return Ok(new ApiResult<int, string>(expireTime, "کد تایید قبلا برای شما پیامک شده است."));

            // Only when no active code exists is a new one stored and sent, answered with 201.
            var token = _mobileTokenService.CreateToken();
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        /// <summary>
        /// Mirror of PostLogin for the mobile route, sharing its "login" bucket.
        /// </summary>
        [Route("mobile/user/login")]
        [HttpPost]
        public async Task<ActionResult> PostMobileLogin([FromBody] ClientLoginViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            if (IsRateLimitExceeded("login", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            if (!_usersService.IsExistsUser(viewModel.Mobile))
                return StatusCode(432, new ApiResult<string>("کاربری با این مشخصات وجود ندارد."));

            var (hasToken, expireTime) = _mobileTokenService.IsActiveToken(viewModel.Mobile);
            if (hasToken)
                return Ok(new ApiResult<int, string>(expireTime, "کد تایید قبلا برای شما پیامک شده است."));

            var token = _mobileTokenService.CreateToken();
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        /// <summary>
        /// Same steps as PostLogin but counted under "token-resend", and an unknown number yields
        /// 400 rather than 432.
        /// </summary>
        [Route("user/token/resend")]
        [HttpPost]
        public async Task<ActionResult> ReLogin([FromBody] ClientLoginViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            if (IsRateLimitExceeded("token-resend", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            if (!_usersService.IsExistsUser(viewModel.Mobile, true))
                return BadRequest(new ApiResult<string>("کاربری با این مشخصات وجود ندارد."));

            var (hasToken, expireTime) = _mobileTokenService.IsActiveToken(viewModel.Mobile);
            if (hasToken)
                return Ok(new ApiResult<int, string>(expireTime, "کد تایید قبلا برای شما پیامک شده است."));

            var token = _mobileTokenService.CreateToken();
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        /// <summary>
        /// Mirror of ReLogin for the mobile route, sharing its "token-resend" bucket.
        /// </summary>
        [Route("mobile/user/token/resend")]
        [HttpPost]
        public async Task<ActionResult> ReMobileLogin([FromBody] ClientLoginViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            if (IsRateLimitExceeded("token-resend", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            if (!_usersService.IsExistsUser(viewModel.Mobile, true))
                return BadRequest(new ApiResult<string>("کاربری با این مشخصات وجود ندارد."));

            var (hasToken, expireTime) = _mobileTokenService.IsActiveToken(viewModel.Mobile);
            if (hasToken)
                return Ok(new ApiResult<int, string>(expireTime, "کد تایید قبلا برای شما پیامک شده است."));

            var token = _mobileTokenService.CreateToken();
            _mobileTokenService.StoreToken(viewModel.Mobile, token);
            await _smsService.SendVerificationCodeAsync(viewModel.Mobile, token);
            return Created("", new ApiResult<int>(_siteSetting.Value.MobileTokenExpireMinutes * 60));
        }

        [Route("user/token/verify")]
        [HttpPost]
        public async Task<ActionResult> PostVerifyToken([FromBody] VerifyViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            // Verification attempts are counted too, so at most three codes per number per minute
            // reach TokenValidation.
            if (IsRateLimitExceeded("token-verify", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            // TokenValidation returns the verdict plus two plan ids; an id of zero or less means
            // there is nothing to send for it.
            var (isValid, userPlanId, newUserPlanId) = _mobileTokenService.TokenValidation(viewModel.Mobile, viewModel.Token);
            if (!isValid)
                return Unauthorized();

            // Referral messages go out only after the code proves valid, and before the user's
            // active flag is checked.
            if (userPlanId > 0)
                _planService.ReferrerCodeSendMessage(userPlanId);
            if (newUserPlanId > 0)
                _planService.ReferrerCodeSendMessage(newUserPlanId);

            // The user is loaded by the padded number; a missing or deactivated account gets 401
            // even with a correct code.
            var user = _usersService.FindUserByMobile(viewModel.Mobile);
            if (user == null || !user.IsActive)
                return Unauthorized();

            // The store records the refresh token's serial together with the access token, and
            // SaveChangesAsync on the unit of work follows, so what the store stages there is
            // committed in one step.
            var result = await _tokenFactoryService.CreateJwtTokensAsync(user);
            await _tokenStoreService.AddUserTokenAsync(user, result.RefreshTokenSerial, result.AccessToken);
            await _uow.SaveChangesAsync();

            // The body holds the access token first and the refresh token second.
            return Ok(new ApiResult<string, string>(result.AccessToken, result.RefreshToken));
        }

        /// <summary>
        /// Mirror of PostVerifyToken for the mobile route, sharing its "token-verify" bucket.
        /// </summary>
        [Route("mobile/user/token/verify")]
        [HttpPost]
        public async Task<ActionResult> PostMobileVerifyToken([FromBody] VerifyViewModel viewModel)
        {
            if (!Int64.TryParse(viewModel.Mobile, out Int64 _))
                return BadRequest(new ApiResult<string>("شماره وارد شده عددی می\u200Cباشد."));
            viewModel.Mobile = Int64.Parse(viewModel.Mobile).ToString("00000000000");

            if (!IranCodesUtils.IsValidIranianMobileNumber(viewModel.Mobile))
                return BadRequest(new ApiResult<string>("شماره وارد شده نامعتبر است."));

            if (IsRateLimitExceeded("token-verify", viewModel.Mobile))
                return StatusCode(429, new ApiResult<string>("تعداد درخواست بیش از حد مجاز است. لطفا بعدا تلاش کنید."));

            var (isValid, userPlanId, newUserPlanId) = _mobileTokenService.TokenValidation(viewModel.Mobile, viewModel.Token);
            if (!isValid)
                return Unauthorized();

            if (userPlanId > 0)
                _planService.ReferrerCodeSendMessage(userPlanId);
            if (newUserPlanId > 0)
                _planService.ReferrerCodeSendMessage(newUserPlanId);

            var user = _usersService.FindUserByMobile(viewModel.Mobile);
            if (user == null || !user.IsActive)
                return Unauthorized();

            var result = await _tokenFactoryService.CreateJwtTokensAsync(user);
            await _tokenStoreService.AddUserTokenAsync(user, result.RefreshTokenSerial, result.AccessToken);
            await _uow.SaveChangesAsync();

            return Ok(new ApiResult<string, string>(result.AccessToken, result.RefreshToken));
        }

        [Authorize(Roles = "user,admin,operator")]
        [Route("user/profile")]
        [HttpGet]
        public IActionResult GetProfile()
        {
            // The user id comes from the caller's claims, not from the request, so each caller
            // gets only their own profile.
            var profile = _usersService.GetProfile(User.Identity.GetUserId());
            return Ok(profile);
        }

        [Authorize(Roles = "user,admin,operator")]
        [Route("user/profile")]
        [HttpPut]
        public IActionResult PutProfile([FromBody] EditUserViewModel viewModel)
        {
            // Any UserId sent in the body is overwritten with the caller's own id before the edit.
            viewModel.UserId = User.Identity.GetUserId();
            _usersService.EditProfile(viewModel);
            return Ok();
        }

        /// <summary>
        /// Counts this request against the IP counter and, when a number is given, against the
        /// number counter as well, returning true if either is over its limit.
        /// </summary>
        private bool IsRateLimitExceeded(string bucket, string? mobile = null)
        {
            // Requests with no known remote address all share the "unknown" key and so one IP
            // quota.
            var ipAddress = HttpContext?.Connection?.RemoteIpAddress?.ToString() ?? "unknown";
            var isIpLimited = Count($"ratelimit:{bucket}:ip:{ipAddress}", _rateLimitCount);

            if (!string.IsNullOrEmpty(mobile))
            {
                // The non-short-circuit | makes the per-number counter advance even when the IP is
                // already over its limit, so both quotas keep counting.
                isIpLimited = isIpLimited | Count($"ratelimit:{bucket}:mobile:{mobile}", _rateLimitPerMobileCount);
            }
            return isIpLimited;
        }

        /// <summary>
        /// Increments the counter under cacheKey and reports whether it has passed limit; with
        /// limit 3 the first three calls return false and the fourth returns true.
        /// </summary>
        private bool Count(string cacheKey, int limit)
        {
            // A missing or expired entry starts from zero.
            if (!_memoryCache.TryGetValue(cacheKey, out int counter))
                counter = 0;

            counter++;

            // Writing the new count replaces the entry and restarts its one-minute expiry.
            _memoryCache.Set(cacheKey, counter, new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = _rateLimitWindow
            });

            // Strictly greater, so exactly limit requests pass within a window.
            return counter > limit;
        }
    }
}
