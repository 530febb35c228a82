/*
 * Turns plan purchases into payment transactions and handles the gateway's return. A signed-in
 * caller posts a plan id, optionally with a voucher, and gets a transaction id back. The gateway
 * then reaches the anonymous result routes, which check order and amount with the payment service,
 * record the result and redirect the browser to the shop's result page, with a tracking code on
 * success. Callers can also page through their own transactions.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using PelteRia.Utilities;
using PelteRia.ViewModels.Payment;

namespace PelteRia.ClientApi.Controllers
{
    [Authorize]
    [Route("api/v1/[controller]")]
    [ApiController]
    public class OrderController : ControllerBase
    {
        private readonly IPaymentService _paymentService;
        private readonly IPlanService _planService;
        private readonly ISmsService _smsService;
        private readonly IVoucherService _voucherService;

        public OrderController(IPaymentService paymentService, IPlanService planService, ISmsService smsService,
            IVoucherService voucherService)
        {
            _paymentService = paymentService;
            _planService = planService;
            _smsService = smsService;
            _voucherService = voucherService;
        }

        [HttpPost("{planId}")]
        public IActionResult Post(int planId)
        {
            var plan = _planService.GetActivePlanById(planId);
            if (plan == null)
            {
                return BadRequest(new ApiResult<string>("پلن فعالی وجود ندارد."));
            }
            // The off price is charged when set, otherwise the list price; an empty transaction id
            // from OrderPlan counts as failure.
            var transId = _paymentService.OrderPlan(planId, plan.OffPrice ?? plan.Price);
            if (!string.IsNullOrEmpty(transId))
            {
                return Ok(new ApiResult<string>(transId));
            }
            else
            {
                return BadRequest(new ApiResult<string>("عملیات با خطا مواجه شد."));
            }
        }

        [HttpPost("{planId}/{voucher}")]
        public IActionResult Post([FromRoute] int planId, string voucher)
        {
            var plan = _planService.GetActivePlanById(planId);
            if (plan == null)
            {
                return BadRequest(new ApiResult<string>("پلن فعالی وجود ندارد."));
            }
            // Only the second item of the validation result is used; a voucher plan id of 0 means
            // the voucher does not apply to this plan.
            var (_, voucherPlanId) = _voucherService.VoucherValidation(voucher, planId);
            if (voucherPlanId == 0)
            {
                return BadRequest(new ApiResult<string>("کد تخفیف نامعتبر است"));
            }

            var result = _voucherService.GetPlanWithVoucher(planId, voucherPlanId);
            // The discounted price overwrites the price on the loaded plan and is what gets
            // charged, with the voucher plan id passed along to the order.
            plan.Price = result.DiscountPrice.Value;
            var transId = _paymentService.OrderPlan(planId, plan.Price, voucherPlanId);
            if (!string.IsNullOrEmpty(transId))
            {
                return Ok(new ApiResult<string>(transId));
            }
            else
            {
                return BadRequest(new ApiResult<string>("عملیات با خطا مواجه شد."));
            }
        }
        [AllowAnonymous]
        [Route("payment/result")]
        [HttpPost]
        public IActionResult ResultPost([FromForm] BankResultViewModel viewModel)
        {
            // Form posts are checked against the stored order by order id, amount and gateway id
            // before anything is recorded; the returned gateway value is copied into the model for
            // BankResult.
            var (isValid, ipg) = _paymentService.ValidatePayment(viewModel.order_id, viewModel.amount, viewModel.id);

            if (!isValid)
            {
                return BadRequest(new ApiResult<string>("مقادیر ورودی نامعتبر است."));
            }

            viewModel.Ipg = ipg;
            var result = _paymentService.BankResult(viewModel);
            // A non-empty result is the tracking code placed in the redirect; an empty one sends
            // the browser to the failure page.
            if (!string.IsNullOrEmpty(result))
            {
                return Redirect("https://shop.example/payment-result?isdone=true&trackingcode=" + result);
            }
            else
            {
                return Redirect("https://shop.example/payment-result?isdone=false");
            }
        }
        [AllowAnonymous]
        [Route("payment/result")]
        [HttpGet]
        public IActionResult ResultGet([FromQuery] BankResultViewModel viewModel)
        {
            // The GET return carries only a token, so the transaction is first verified with the
            // gateway; a null result or status 0 counts as a failed payment.
            var result = _paymentService.VerifyVandarTransaction(viewModel.token);
            if (result == null || result.status == 0)
            {
                return BadRequest(new ApiResult<string>("پرداخت ناموفق می\u200Cباشد"));
            }
            // factorNumber is parsed as the order id, and int.Parse throws on a non-numeric value,
            // which is not caught here; the amount is floored to a whole number, so 15000.9
            // becomes 15000.
            var (isValid, ipg) = _paymentService.ValidatePayment(int.Parse(result.factorNumber),
                Convert.ToInt64(Math.Floor(Convert.ToDouble(result.amount))), viewModel.token);

            if (!isValid)
            {
                return BadRequest(new ApiResult<string>("مقادیر ورودی نامعتبر است."));
            }

            viewModel.Ipg = ipg;
            // The verified gateway values replace whatever came in the query, and the gateway's
            // transaction id doubles as the tracking code.
            viewModel.amount = Convert.ToInt64(Math.Floor(Convert.ToDouble(result.amount)));
            viewModel.factorNumber = result.factorNumber;
            viewModel.transId = result.transId;
            viewModel.status = result.status;
            viewModel.refnumber = result.refnumber;
            viewModel.trackingCode = result.transId.ToString();
            viewModel.cardNumber = result.cardNumber;
            viewModel.paymentDate = result.paymentDate;

            var res = _paymentService.BankResult(viewModel);
            if (!string.IsNullOrEmpty(res))
            {
                return Redirect("https://shop.example/payment-result?isdone=true&trackingcode=" + res);
            }
            else
            {
                return Redirect("https://shop.example/payment-result?isdone=false");
            }
        }

        [Authorize]
        [HttpGet("payment/transactions/page/{page}/size/{pageSize}")]
        public PagedQueryResult<TransactionPagedViewModel> GetPagedTransaction(int page, int pageSize)
        {
            // The user id is taken from the caller's claims, so only their own transactions are
            // paged.
            return _paymentService.GetPagedTransaction(new PaymentQueryViewModel()
            {
                UserId = User.Identity.GetUserId(),
                Page = page,
                PageSize = pageSize
            });
        }
    }
}
