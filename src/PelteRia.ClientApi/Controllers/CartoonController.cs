/*
 * Serves the cartoon catalog: paged listing, detail by id and the newest items for anyone.
 * Signed-in callers can also set bookmarks and ratings and page through their bookmarks. Each
 * action hands its route values straight to the cartoon service.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Cartoon;

namespace PelteRia.ClientApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CartoonController : Controller
    {
        private readonly ICartoonService _cartoonService;

        public CartoonController(ICartoonService cartoonService)
        {
            _cartoonService = cartoonService;
        }

        [HttpGet]
        public IActionResult GetPagedCartoon([FromQuery] CartoonQueryViewModel queryModel)
        {
            return Ok(_cartoonService.GetFrontPagedCartoon(queryModel));
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetById(string id)
        {
            // Only authenticated callers are logged as viewers, and the log is written before the
            // cartoon is fetched.
            if (User.Identity.IsAuthenticated)
            {
                await _cartoonService.LogViewer(id);
            }
            return Ok(_cartoonService.GetActiveById(id));
        }

        [HttpGet("newest")]
        public IActionResult GetNewest()
        {
            return Ok(_cartoonService.GetNewest());
        }
        [Authorize]
        [HttpPut("book-mark/{cartoonId}")]
        public IActionResult UpdateBookmark(string cartoonId)
        {
            try
            {
                // Any exception from the service becomes a plain 400 with a fixed message instead
                // of an error response.
                var bookmark = _cartoonService.UpdateBookmark(cartoonId);
                return Ok(new ApiResult<bool>(bookmark));
            }
            catch (Exception)
            {
                return BadRequest("درخواست نامعتبر است.");
            }
        }
        [Authorize]
        [HttpPut("rate/{cartoonId}/{rate}")]
        public IActionResult UpdateRate(string cartoonId, decimal rate)
        {
            // Rates above 5 are rejected here; every other value goes on to the service.
            if (rate > 5)
            {
                return BadRequest(new ApiResult<string>("حداکثر امتیاز مجاز 5 می باشد."));
            }
            try
            {
                var newRate = _cartoonService.UpdateRate(cartoonId, rate);
                // The body carries the new rating from the service first and the submitted rate
                // second.
                return Ok(new ApiResult<decimal, decimal>(newRate, rate));
            }
            catch
            {
                // As with bookmarks, any failure in the service is reported as a plain 400.
                return BadRequest("درخواست نامعتبر است.");
            }
        }
        [Authorize]
        [Route("book-mark/page/{page}")]
        [HttpGet]
        public IActionResult GetPagedCartoonBookmark(int page)
        {
            // Without a size in the route, pages hold 12 cartoons.
            return Ok(_cartoonService.GetPagedCartoonBookmark(page, 12));
        }

        [Authorize]
        [Route("book-mark/page/{page}/size/{pageSize}")]
        [HttpGet]
        public IActionResult GetPagedCartoonBookmark(int page, int pageSize)
        {
            return Ok(_cartoonService.GetPagedCartoonBookmark(page, pageSize));
        }
    }
}
