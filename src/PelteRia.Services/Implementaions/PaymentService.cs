/*
 * Runs plan purchases through an online payment gateway. OrderPlan stores a PaymentInit row, asks
 * the gateway for a payment link and saves the gateway's transaction id on that row. When the user
 * comes back, ValidatePayment checks the init row, and BankResult stores a PaymentResult, verifies
 * it with the gateway and, if it is verified, grants the plan and sends an SMS. The constructor
 * sets up one HttpClient from the first enabled gateway setting, and every gateway call blocks on
 * .Result. Paged transaction lists come from stored procedures that return the total row count in
 * an output parameter.
 */
using System.Text;
using System.Text.Json;
using AutoMapper;
using DNTPersianUtils.Core;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Enums;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Payment;
using PelteRia.ViewModels.Plan;
using PelteRia.ViewModels.User;

namespace PelteRia.Services.Implementaions;

public class PaymentService : IPaymentService
{
    private readonly IWebHostEnvironment _env;
    private readonly IMapper _mapper;
    private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IHttpContextAccessor _contextAccessor;
    private readonly IPlanService _planService;
    private readonly IUnitOfWork _uow;
    private readonly IUsersService _usersService;
    private readonly ISmsService _smsService;
    private readonly DbSet<PaymentInit> _paymentInit;
    private readonly DbSet<PaymentResult> _paymentResult;

    private readonly HttpClient _httpClient;

   /// <summary>
   /// The first enabled gateway entry. It supplies the base URL, API key and redirect URLs, and
   /// decides which gateway new orders are sent to.
   /// </summary>
   private readonly PaymentApiSetting? _gatewayInfo;

    public PaymentService(IWebHostEnvironment env, IMapper mapper, IOptionsSnapshot<SiteSettings> siteSetting,
        IHttpClientFactory httpClientFactory, IHttpContextAccessor contextAccessor, IPlanService planService, IUnitOfWork uow, IUsersService usersService, ISmsService smsService)
    {
        _env = env;
        _mapper = mapper;
        _siteSetting = siteSetting;
        _httpClientFactory = httpClientFactory;
        _contextAccessor = contextAccessor;
        _planService = planService;
        _uow = uow;
        _usersService = usersService;
        _smsService = smsService;
        _paymentInit = _uow.Set<PaymentInit>();
        _paymentResult = _uow.Set<PaymentResult>();

        // The base address and default headers are set on this client right after it is created.
        // Every later relative path is resolved against _gatewayInfo.Url.
        _httpClient = _httpClientFactory.CreateClient("payment-service");

      

        // If more than one entry is enabled, the first one in the settings list wins.
        _gatewayInfo = _siteSetting.Value.PaymentApiSetting.FirstOrDefault(x => x.Enable);

        _httpClient.BaseAddress = new Uri(_gatewayInfo.Url);


        // In development with IdPay, a sandbox header is sent instead of the key. Every other case
        // sends X-API-KEY, and the Vandar calls also put api_key in their JSON bodies.
        if (env.IsDevelopment() && _gatewayInfo.IPG == PaymentGateway.IdPay)
        {
            _httpClient.DefaultRequestHeaders.Add("X-SANDBOX", "1");
        }
        else
        {
            _httpClient.DefaultRequestHeaders.Add("X-API-KEY", _gatewayInfo.ApiKey);
        }
    }

    public string? OrderPlan(int planId, long amount, int? voucherPlanId = null)
    {
        // In development every order costs 10000 whatever the caller passes. That amount is stored
        // on the init row, so ValidatePayment later has to match 10000.
        if (_env.IsDevelopment())
        {
            amount = 10000;
        }

        var initEntity = new PaymentInit()
        {
            Amount = amount,
            RedirectUrl = _env.IsDevelopment()
                ? _gatewayInfo.DeveloperRedirectUrl
                : _gatewayInfo.RedirectUrl,
            UserId = _contextAccessor.HttpContext.User.Identity.GetUserId(),
            CreateDate = DateTime.Now,
            PlanId = planId,
            voucherPlanId = voucherPlanId,
            Ipg = _gatewayInfo.IPG
        };
        _paymentInit.Add(initEntity);
        // Saving before the gateway call means the Id sent as order_id and factorNumber is the one
        // stored with the row. The gateway echoes it back, and BankResult uses it as
        // PaymentInitId.
        _uow.SaveChanges();
        // Both field spellings are filled (phone/mobile_number, callback/callback_url,
        // order_id/factorNumber), so one body serves either gateway.
        var url = GenerateIpgLink(new IpgPaymentDto()
        {
            api_key = _gatewayInfo.ApiKey,
            order_id = initEntity.Id,
            factorNumber = initEntity.Id.ToString(),
            amount = amount,
            phone = _contextAccessor.HttpContext.User.Identity.GetMobile(),
            mobile_number = _contextAccessor.HttpContext.User.Identity.GetMobile(),
            callback = initEntity.RedirectUrl,
            callback_url = initEntity.RedirectUrl,
            
        }, _gatewayInfo.IPG);
        // If the gateway call failed, TransId and the returned link are null. ValidatePayment can
        // then never match this row, because it compares TransId.
        initEntity.TransId = url.TransId;
        _uow.SaveChanges();
        return url.Link;
    }

    /// <summary>
    /// Returns (null, null) unless the gateway accepts. For IdPay the link and id come from the
    /// response. For Vandar the link is the configured Url plus "/v3/" plus the token, and the
    /// token doubles as the trans id.
    /// </summary>
    private (string? Link, string? TransId) GenerateIpgLink(IpgPaymentDto body, PaymentGateway ipg)
    {
        (string? Link, string? TransId) result = (null, null);
        // Declared outside the try so the catch block can log the gateway's response body.
        HttpResponseMessage? response = new HttpResponseMessage();
        try
        {
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var record = new PaymentResultViewModel();
            switch (ipg)
            {
                case PaymentGateway.IdPay:
                    response = _httpClient.PostAsync("v1.1/payment", content).Result;
                    response.EnsureSuccessStatusCode();
                    record = JsonSerializer.Deserialize<PaymentResultViewModel>(response.Content.ReadAsStringAsync().Result,
                        new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
                    result = (record?.Link, record?.Id);

                    break;
                case PaymentGateway.Vandar:
                    response = _httpClient.PostAsync("/api/v3/send", content).Result;
                    response.EnsureSuccessStatusCode();
                    record = JsonSerializer.Deserialize<PaymentResultViewModel>(response.Content.ReadAsStringAsync().Result,
                        new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
                    // A status of 1 means Vandar accepted the request. Any other status is logged
                    // with the callback URL and the raw body, and result stays (null, null).
                    if (record?.Status == 1)
                    {
                        result = (_gatewayInfo.Url + "/v3/" + record.Token, record.Token);
                    }
                    else
                    {
                        Console.WriteLine($"[payment] Vandar refused callback {body.callback_url}: {response.Content.ReadAsStringAsync().Result}");
                    }

                    break;
            }

            return result;
        }
        catch (Exception ex)
        {
            // Nothing after each assignment to result can throw, so this catch returns (null,
            // null). The nested try makes sure a failure while reading the body cannot replace the
            // logged exception.
            Console.WriteLine($"[payment] {ipg} request failed: {ex.Message}");
            try
            {
                var errBody = response?.Content?.ReadAsStringAsync().Result;
                if (!string.IsNullOrWhiteSpace(errBody))
                {
                    Console.WriteLine($"[payment] {ipg} response body: {errBody}");
                }
            }
            catch
            {
                // ignore – logging must not mask the original failure
            }
            return result;
        }
    }

    /// <summary>
    /// Posts the callback token to the transaction endpoint and returns the details. A network
    /// error, a non-success status or JSON that can't be read all give null.
    /// </summary>
    public VandarBankResultDto? VerifyVandarTransaction(string token)
    {
        try
        {
            var content = new StringContent(JsonSerializer.Serialize(new
            {
                api_key = _gatewayInfo.ApiKey,
                token = token
            }), Encoding.UTF8, "application/json");
            var response = _httpClient.PostAsync("api/v3/transaction", content).Result;
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<VandarBankResultDto>(response.Content.ReadAsStringAsync().Result,
                new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Handles the gateway callback. It maps the fields for the gateway named in viewModel.Ipg and
    /// saves the result first, so a record and an Id exist even if verification fails. It returns
    /// the TransId once the plan has been granted, and null otherwise.
    /// </summary>
    public string? BankResult(BankResultViewModel viewModel)
    {
        var entity = new PaymentResult();

        if (viewModel.Ipg == PaymentGateway.IdPay)
        {
            entity = new PaymentResult()
            {
                Amount = viewModel.amount,
                OperationTypeId = 0,
                TransactionTypeId = 0,
                PaymentInitId = viewModel.order_id,
                TransId = viewModel.id,
                Status = viewModel.status,
                CardNumber = viewModel.card_no,
                CreateDate = DateTime.Now,
                TrackId = viewModel.track_id
            };
        }

        if (viewModel.Ipg == PaymentGateway.Vandar)
        {
            entity = new PaymentResult()
            {
                Amount = viewModel.amount,
                TransactionTypeId = 0,
                PaymentInitId = int.Parse(viewModel.factorNumber),
                TransId = viewModel.transId.ToString(),
                Status = viewModel.status,
                RefNumber = viewModel.refnumber,
                TrackingCode = viewModel.trackingCode,
                CardNumber = viewModel.cardNumber,
                CreateDate = DateTime.Parse(viewModel.paymentDate)
            };
        }

        _paymentResult.Add(entity);
        _uow.SaveChanges();

        if (viewModel.Ipg == PaymentGateway.IdPay)
        {
            // VerifyIdPay has no try block, so a network failure here propagates out of
            // BankResult.
            var isSuccessVerify = VerifyIdPay(entity.PaymentInitId.Value, entity.TransId);
            if (isSuccessVerify)
            {
                var paymentInit = _paymentInit.AsNoTracking().FirstOrDefault(x => x.Id == entity.PaymentInitId);
                // entity is still tracked from the Add above, so the SaveChanges below writes
                // IsVerified as an update.
                entity.IsVerified = true;

                // AddUserPlan links the grant to this result's Id and returns the expiry date used
                // in the SMS.
                var expireDate = _planService.AddUserPlan(paymentInit!.UserId, paymentInit.PlanId.Value, entity.Id,
                    paymentInit.voucherPlanId);
                
                _uow.SaveChanges();
                SendBuyPlanMessage(paymentInit.PlanId.Value,paymentInit.UserId,expireDate);
                return entity.TransId;
            }
        }

        // Vandar is verified with the token from the callback rather than the stored trans id.
        if (viewModel.Ipg == PaymentGateway.Vandar && VerifyVandar(viewModel.token))
        {
            var paymentInit = _paymentInit.AsNoTracking().FirstOrDefault(x => x.Id == entity.PaymentInitId);
            entity.IsVerified = true;

            var expireDate = _planService.AddUserPlan(paymentInit!.UserId, paymentInit.PlanId.Value, entity.Id,
                paymentInit.voucherPlanId);

            _uow.SaveChanges();

            SendBuyPlanMessage(paymentInit.PlanId.Value,paymentInit.UserId,expireDate);
            return entity.TransId;
        }

        // Reached by an IdPay verify that failed, a Vandar verify that failed, or any other
        // gateway value.
        entity.IsVerified = false;
        _uow.SaveChanges();

        return null;
    }

    /// <summary>
    /// Grants the plan again from an already verified result for the given init id. Include loads
    /// the PaymentInit row to get the user, plan and voucher. A verified result must exist, or the
    /// dereference below throws.
    /// </summary>
    public void AssignedPlan(long paymentId)
    {
        var paymentResult =
            _paymentResult.AsNoTracking().Include(x => x.PaymentInit).FirstOrDefault(x =>
                x.PaymentInitId == paymentId && x.IsVerified.HasValue && x.IsVerified.Value);
        var expireDate = _planService.AddUserPlan(paymentResult.PaymentInit.UserId,
            paymentResult.PaymentInit.PlanId.Value, paymentResult.Id, paymentResult.PaymentInit.voucherPlanId);
        SendBuyPlanMessage(paymentResult.PaymentInit.PlanId.Value,paymentResult.PaymentInit.UserId,expireDate);
    }

    /// <summary>
    /// Manual assignment with no payment: AddUserPlan gets a description and no payment result id.
    /// </summary>
    public void AssignedPlan(AssignPlanViewModel viewModel)
    {
        var expireDate = _planService.AddUserPlan(viewModel.UserId, viewModel.PlanId, description: viewModel.Description);
        
        SendBuyPlanMessage(viewModel.PlanId,viewModel.UserId,expireDate);
    }

    /// <summary>
    /// Builds a three-line SMS with the user's name, the plan title and the expiry as a short
    /// Persian date with hours, then a closing line. The plan is read with GetActivePlanById.
    /// </summary>
    private void SendBuyPlanMessage(int planId,int userId, DateTime expireDate)
    {
        var plan = _planService.GetActivePlanById(planId);
        var user = _usersService.GetProfile(userId);
        
        var message = new StringBuilder();
        
        message.AppendLine($"{user.Name} عزیز");
        message.AppendLine($"خرید اشتراک {plan.Title} با موفقیت انجام شد. این پلن تا تاریخ {expireDate.ToShortPersianDateTimeString(withHours: true)} معتبر است.");
        message.Append("پرستوک");

        _smsService.SendMessageAsync(user.Mobile, message.ToString());
    }

    /// <summary>
    /// Success is judged only by the HTTP status code; the response body is not read.
    /// </summary>
    private bool VerifyIdPay(long orderId, string? transId)
    {
        var body = new { id = transId, order_id = orderId };
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = _httpClient.PostAsync("v1.1/payment/verify", content).Result;
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Verified only when the body's status is 1. This deserialization has no case-insensitive
    /// option, so the JSON names must match PaymentVerifyDto's property names exactly. Any
    /// exception returns false.
    /// </summary>
    private bool VerifyVandar(string? token)
    {
        try
        {
            var content = new StringContent(JsonSerializer.Serialize(new
            {
                api_key = _gatewayInfo.ApiKey,
                token = token
            }), Encoding.UTF8, "application/json");
            var response = _httpClient.PostAsync("api/v3/verify", content).Result;
            response.EnsureSuccessStatusCode();
            var record =
                JsonSerializer.Deserialize<PaymentVerifyDto>(response.Content.ReadAsStringAsync().Result);

            return record.status == 1;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    /// <summary>
    /// The init row must match id, amount and transId together, and no PaymentResult may exist for
    /// it yet. So a second callback for an order that has already been handled is rejected. For
    /// example, if init 42 already has a result, the method returns (false, null). On success it
    /// returns the gateway, which BankResult needs.
    /// </summary>
    public (bool, PaymentGateway?) ValidatePayment(int id, long amount, string transId)
    {
        var initEntity = _paymentInit.AsNoTracking()
            .FirstOrDefault(x => x.Id == id && x.Amount == amount && x.TransId == transId);
        if (initEntity is null)
        {
            return (false, null);
        }

        var resultEntity =
            _paymentResult.AsNoTracking().FirstOrDefault(x => x.PaymentInitId == initEntity.Id);

        if (resultEntity is not null)
        {
            return (false, null);
        }

        return (true, initEntity.Ipg);
    }

    public PagedQueryResult<UserPaymentListViewModel> GetPagedUserTransaction(PaymentQueryViewModel viewModel)
    {
        var result = new PagedQueryResult<UserPaymentListViewModel>();

        var paramOutPut = new Microsoft.Data.SqlClient.SqlParameter
        {
            ParameterName = "@Qty",
            DbType = System.Data.DbType.Int32,
            Direction = System.Data.ParameterDirection.Output
        };

        // Skip is (Page - 1) * PageSize. Page 3 with PageSize 20 skips 40 rows and takes 20.
        var query = _uow.Set<Sp_GetPagedUserTransaction>()
            .FromSqlRaw("EXECUTE GetPagedUserTransaction @UserId = {0},@IsVerified = {1},@CardNumber = {2},@FromDate = {3},@ToDate = {4},@Skip = {5},@Take = {6},@Qty={7} output",
                viewModel.UserId, viewModel.IsVerified, viewModel.CardNumber, viewModel.FromDate, viewModel.ToDate, (viewModel.Page - 1) * viewModel.PageSize,
                viewModel.PageSize, paramOutPut).AsNoTracking().ToList();

        // The output value is only set after the command has run, which is why ToList comes first.
        // Reading it earlier would give no count.
        result.TotalItems = (int)paramOutPut.Value;
        result.Items = _mapper.Map<List<UserPaymentListViewModel>>(query);
        return result;
    }

    public PagedQueryResult<TransactionPagedViewModel> GetPagedTransaction(PaymentQueryViewModel viewModel)
    {
        var result = new PagedQueryResult<TransactionPagedViewModel>();

        var paramOutPut = new Microsoft.Data.SqlClient.SqlParameter
        {
            ParameterName = "@Qty",
            DbType = System.Data.DbType.Int32,
            Direction = System.Data.ParameterDirection.Output
        };

        // Same paging as above but filtered only by user. This query has no AsNoTracking, so its
        // rows are tracked by the context.
        var query = _uow.Set<Sp_GetPagedTransaction>()
            .FromSqlRaw("EXECUTE GetPagedTransaction @UserId = {0}, @Skip = {1},@Take = {2},@Qty={3} output",
                viewModel.UserId, (viewModel.Page - 1) * viewModel.PageSize,
                viewModel.PageSize, paramOutPut).ToList();

        result.TotalItems = (int)paramOutPut.Value;
        result.Items = _mapper.Map<List<TransactionPagedViewModel>>(query);
        return result;
    }
}
