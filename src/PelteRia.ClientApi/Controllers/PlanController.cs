/*
 * Lists active plans, optionally priced with a voucher, and returns the signed-in caller's current
 * plan.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;

namespace PelteRia.ClientApi.Controllers
{
    [Route("api/v1/[controller]")]
    [ApiController]
    public class PlanController : Controller
    {
        private readonly IPlanService _planService;
        private readonly IVoucherService _voucherService;

        public PlanController(IPlanService planService, IVoucherService voucherService)
        {
            _planService = planService;
            _voucherService = voucherService;
        }

        [Route("List")]
        [HttpGet]
        public IActionResult GetList()
        {
            // A null voucher id asks for the active plans with no voucher applied.
            return Ok(_planService.GetActivePlan(null));
        }
        [Route("List/{voucher}")]
        [HttpGet]
        public IActionResult GetList(string voucher)
        {
            // Only the first item, the voucher id, is used; 0 means the code is invalid and yields
            // 400 before any plans are read.
            var (voucherId, _) = _voucherService.VoucherValidation(voucher, null);
            if (voucherId == 0)
            {
                return BadRequest(new ApiResult<string>("کد تخفیف نامعتبر است"));
            }
            return Ok(_planService.GetActivePlan(voucherId));
        }

        [Authorize]
        [Route("current")]
        [HttpGet]
        public IActionResult GetCurrentPlan()
        {
            return Ok(_planService.GetCurrent());
        }
    }
}
