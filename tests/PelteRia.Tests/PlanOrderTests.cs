/*
 * Tests the plan list, order and payment-return endpoints over HTTP, as fresh signed-in users.
 * Order posts a plan, with an optional voucher, and maps the returned gateway link to the Payment
 * the Payments host recorded. A test then calls Payments.MarkPaid or leaves the payment unpaid,
 * and returns to the API the way the gateway does: an IdPay form post, or a Vandar GET with a
 * token. PlansOf then shows which UserPlan rows were created. The Vandar test swaps which gateway
 * is enabled in configuration and swaps it back afterwards.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Entities.Model;
using StandInHosts;
using static PelteRia.Tests.ApiFixture;

namespace PelteRia.Tests;

[Collection("api")]
public class PlanOrderTests(ApiFixture api)
{
    /// <summary>
    /// Each call makes a voucher with a unique code and one VoucherPlan for the given plan. It
    /// starts 20 days ago and ends daysLeft days from now, so a negative daysLeft gives an expired
    /// voucher.
    /// </summary>
    private string AddVoucher(Plan plan, int amount, bool isPercentage = true, int validCountPerUser = 1, int daysLeft = 10) => api.Db(db =>
    {
        var voucher = new Voucher { Name = "Voucher", Code = ApiFixture.NewId(), CreateDate = DateTime.Now };
        voucher.VoucherPlan.Add(new VoucherPlan
        {
            PlanId = plan.Id, Amount = amount, IsPercentage = isPercentage, ValidCountPerUser = validCountPerUser,
            StartDate = DateTime.Now.AddDays(-20), EndDate = DateTime.Now.AddDays(daysLeft), CreateDate = DateTime.Now
        });
        db.Add(voucher);
        db.SaveChanges();
        return voucher.Code!;
    });

    /// <summary>
    /// The voucher, if any, is added as an extra path segment. The response's data is a link whose
    /// last segment is the payment's key in Payments.All.
    /// </summary>
    private static async Task<Payments.Payment> Order(HttpClient user, int planId, string? voucher = null)
    {
        var response = await user.PostAsync($"api/v1/Order/{planId}" + (voucher == null ? "" : "/" + voucher), null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return Payments.All[(await Json(response)).GetProperty("data").GetString()!.Split('/')[^1]];
    }

    /// <summary>Posts the form of IdPay's pay page back to the API, as the payer's browser does (with another amount, if given).</summary>
    private async Task<HttpResponseMessage> IdPayReturn(Payments.Payment payment, long? amount = null)
    {
        // A separate HttpClient loads the gateway page directly, with no API credentials.
        using var browser = new HttpClient();
        var page = await browser.GetStringAsync($"{api.HostsUrl}p/ws/{payment.Id}");
        // Each name/value input pair on the page goes into the form. Changing amount imitates a
        // return whose amount differs from the payment.
        var form = Regex.Matches(page, "name=\"(\\w+)\" value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        if (amount != null)
            form["amount"] = amount.Value.ToString();
        return await api.Client().PostAsync("api/v1/Order/payment/result", new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Rows are ordered by Id, so index 0 is the first plan assigned.
    /// </summary>
    private List<UserPlan> PlansOf(Plan plan) => api.Db(db => db.Set<UserPlan>().Where(x => x.PlanId == plan.Id).OrderBy(x => x.Id).ToList());

    [Fact]
    public async Task Plans_ListsActiveVisiblePlansTheirVoucherPricesAndTheCurrentPlan()
    {
        var (cheap, dear, hidden) = (api.AddPlan("Cheap", 100_000), api.AddPlan("Dear", 200_000, offPrice: 150_000), api.AddPlan("Hidden", 1, isActive: false));
        // A 10 percent voucher on Cheap takes 100,000 down to 90,000.
        var code = AddVoucher(cheap, 10);
        var mobile = ApiFixture.NewMobile();
        var client = api.Client(await api.SignIn(mobile));
        // The user's plans are replaced with one running Dear plan, which Plan/current must
        // report.
        api.Db(db =>
        {
            var userId = db.Set<User>().Single(x => x.Mobile == mobile).Id;
            db.Set<UserPlan>().Where(x => x.UserId == userId).ExecuteDelete();
            db.Add(new UserPlan { UserId = userId, PlanId = dear.Id, CreateDate = DateTime.Now.AddDays(-1), ExpireDate = DateTime.Now.AddDays(5) });
            return db.SaveChanges();
        });

        var plans = (await Json(await client.GetAsync("api/v1/Plan/List"))).EnumerateArray().ToList();
        var discounted = (await Json(await client.GetAsync("api/v1/Plan/List/" + code))).EnumerateArray().ToList();
        JsonElement Of(List<JsonElement> list, Plan plan) => list.Single(x => x.GetProperty("id").GetInt32() == plan.Id);

        Assert.Equal(JsonValueKind.Null, Of(plans, cheap).GetProperty("discountPrice").ValueKind);
        Assert.Equal(150_000, Of(plans, dear).GetProperty("offPrice").GetInt32());
        Assert.DoesNotContain(plans, x => x.GetProperty("id").GetInt32() == hidden.Id);
        Assert.Equal(90_000, Of(discounted, cheap).GetProperty("discountPrice").GetInt32());
        // The voucher covers only Cheap, so Dear gets no discount price, and an unknown code is a
        // bad request.
        Assert.Equal(JsonValueKind.Null, Of(discounted, dear).GetProperty("discountPrice").ValueKind);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/Plan/List/NOSUCH")).StatusCode);
        Assert.Equal("Dear", (await Json(await client.GetAsync("api/v1/Plan/current"))).GetProperty("title").GetString());
    }

    [Fact]
    public async Task Order_LinksToTheGatewayForThePriceOrTheDiscountedPrice()
    {
        var (plan, other, inactive) = (api.AddPlan("Order", 120_000), api.AddPlan("Other", 80_000), api.AddPlan("Inactive", 10, isActive: false));
        // A fixed 20,000 off 120,000 gives the 100,000 asserted below.
        var code = AddVoucher(plan, 20_000, isPercentage: false);
        var user = api.Client(await api.SignIn());

        Assert.Equal(120_000, (await Order(user, plan.Id)).Amount);
        Assert.Equal(100_000, (await Order(user, plan.Id, code)).Amount);
        // A voucher for another plan, or an inactive plan, is refused. The request without a
        // sign-in is unauthorized.
        Assert.Equal(HttpStatusCode.BadRequest, (await user.PostAsync($"api/v1/Order/{other.Id}/{code}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await user.PostAsync($"api/v1/Order/{inactive.Id}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Client().PostAsync($"api/v1/Order/{plan.Id}", null)).StatusCode);
    }

    [Fact]
    public async Task IdPayResult_AssignsOnlyPaidPaymentsOnceExtendingTheRunningPlan()
    {
        var plan = api.AddPlan("IdPay month", 90_000);
        var mobile = ApiFixture.NewMobile();
        var user = api.Client(await api.SignIn(mobile));

        var unpaid = await Order(user, plan.Id);
        // An unpaid payment redirects with isdone=false. The payment is then spent, so a second
        // return is refused.
        Assert.EndsWith("isdone=false", (await IdPayReturn(unpaid)).Headers.Location!.ToString());
        Assert.Equal(HttpStatusCode.BadRequest, (await IdPayReturn(unpaid)).StatusCode);
        Assert.Empty(PlansOf(plan));

        var paid = await Order(user, plan.Id);
        Payments.MarkPaid(paid.Id);
        // A return with the wrong amount is refused without spending the payment, because the next
        // correct return still succeeds.
        Assert.Equal(HttpStatusCode.BadRequest, (await IdPayReturn(paid, amount: 1)).StatusCode);
        Assert.EndsWith("isdone=true&trackingcode=" + paid.Id, (await IdPayReturn(paid)).Headers.Location!.ToString());
        var again = await Order(user, plan.Id);
        Payments.MarkPaid(again.Id);
        await IdPayReturn(again);

        var plans = PlansOf(plan);
        Assert.Equal(2, plans.Count);
        // The first plan runs 30 days from now. The second starts where the first ends, so its
        // expiry is 30 days later still.
        Assert.InRange(plans[0].ExpireDate, DateTime.Now.AddDays(29.9), DateTime.Now.AddDays(30));
        Assert.Equal(plans[0].ExpireDate.AddDays(30), plans[1].ExpireDate);
        // With a page size of 1, the newest transaction is the second paid order.
        var transactions = await Json(await user.GetAsync("api/v1/Order/payment/transactions/page/1/size/1"));
        Assert.Equal(again.TrackId, transactions.GetProperty("items")[0].GetProperty("trackId").GetInt64());
        Assert.Contains("IdPay month", await ApiFixture.Sms(mobile, text => text.Contains("IdPay month")));
    }

    [Fact]
    public async Task VandarResult_AssignsOnlyPaidPaymentsOnce()
    {
        var config = api.Services.GetRequiredService<IConfiguration>();
        (config["SiteSettings:PaymentApiSetting:0:Enable"], config["SiteSettings:PaymentApiSetting:1:Enable"]) = ("false", "true");
        try
        {
            var plan = api.AddPlan("Vandar month", 70_000);
            var mobile = ApiFixture.NewMobile();
            var user = api.Client(await api.SignIn(mobile));
            // A Vandar return is a GET carrying the payment id as the token.
            Task<HttpResponseMessage> Return(string token) => api.Client().GetAsync("api/v1/Order/payment/result?token=" + token);

            var unpaid = await Order(user, plan.Id);
            Assert.EndsWith("isdone=false", (await Return(unpaid.Id)).Headers.Location!.ToString());
            Assert.Equal(HttpStatusCode.BadRequest, (await Return(unpaid.Id)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Return("NOSUCH")).StatusCode);
            Assert.Empty(PlansOf(plan));

            var paid = await Order(user, plan.Id);
            Payments.MarkPaid(paid.Id);
            // This gateway's tracking code is the TrackId, stored both as the result's TransId and
            // as its TrackingCode.
            Assert.EndsWith("isdone=true&trackingcode=" + paid.TrackId, (await Return(paid.Id)).Headers.Location!.ToString());
            Assert.Equal(paid.TrackId.ToString(), api.Db(db => db.Set<PaymentResult>().Single(x => x.TransId == paid.TrackId.ToString()).TrackingCode));
            Assert.Single(PlansOf(plan));
            Assert.Contains("Vandar month", await ApiFixture.Sms(mobile, text => text.Contains("Vandar month")));
        }
        finally
        {
            (config["SiteSettings:PaymentApiSetting:0:Enable"], config["SiteSettings:PaymentApiSetting:1:Enable"]) = ("true", "false");
        }
    }

    [Fact]
    public async Task Vouchers_AreRefusedWhenExpiredForAnotherPlanOrUsedUp()
    {
        var (plan, other) = (api.AddPlan("Voucher plan", 50_000), api.AddPlan("Voucher other", 50_000));
        // One voucher ended a day ago, and the other may be used once per user.
        var (expired, single) = (AddVoucher(plan, 10, daysLeft: -1), AddVoucher(plan, 10, validCountPerUser: 1));
        var user = api.Client(await api.SignIn());

        Assert.Equal(HttpStatusCode.BadRequest, (await user.PostAsync($"api/v1/Order/{plan.Id}/{expired}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await user.PostAsync($"api/v1/Order/{other.Id}/{single}", null)).StatusCode);
        var payment = await Order(user, plan.Id, single);
        Payments.MarkPaid(payment.Id);
        // After one paid use, the single-use voucher is refused for the same user.
        await IdPayReturn(payment);
        Assert.Equal(HttpStatusCode.BadRequest, (await user.PostAsync($"api/v1/Order/{plan.Id}/{single}", null)).StatusCode);
    }

    [Fact]
    public async Task Transactions_ListTheUsersPaymentsNewestFirstWithTheirTotal()
    {
        var plan = api.AddPlan("Transactions", 60_000);
        // 50 percent off 60,000 is the 30,000 expected on the newest item.
        var code = AddVoucher(plan, 50);
        var user = api.Client(await api.SignIn());
        await Order(user, plan.Id);
        await Order(user, plan.Id, code);

        var page = await Json(await user.GetAsync("api/v1/Order/payment/transactions/page/1/size/1"));

        // Both orders count, though neither was paid.
        Assert.Equal(2, page.GetProperty("totalItems").GetInt32());
        var item = Assert.Single(page.GetProperty("items").EnumerateArray());
        Assert.Equal(("Transactions", 30_000, "Voucher"), (item.GetProperty("title").GetString(), item.GetProperty("amount").GetInt32(),
            item.GetProperty("voucherName").GetString()));
    }
}
