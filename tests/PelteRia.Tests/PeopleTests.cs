/*
 * Integration tests for the voucher, report, user, plan and payment services, run against the
 * shared ApiFixture. Each service is resolved from `api.Scope()`, and rows are seeded or checked
 * directly through `api.Db`. Every test makes its own users with NewUser and its own plans, then
 * picks out its rows by id, code or a random key, because the database is shared with the other
 * tests in the collection. Direct inserts build states such as recorded voucher uses or verified
 * payments with no UserPlan, and the services are then run against them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels.Payment;
using PelteRia.ViewModels.Report;
using PelteRia.ViewModels.User;
using PelteRia.ViewModels.Voucher;

namespace PelteRia.Tests;

/// <summary>
/// Tests in the "api" collection share one ApiFixture and do not run in parallel with each other,
/// so data written here stays visible to later tests.
/// </summary>
[Collection("api")]
public class PeopleTests(ApiFixture api)
{
    /// <summary>
    /// Signing in with a fresh mobile creates the user row, and its id is then looked up. Tests use
    /// the mobile for mobile filters and SMS checks, and the id for everything else.
    /// </summary>
    private async Task<(string Mobile, int Id)> NewUser()
    {
        var mobile = ApiFixture.NewMobile();
        await api.SignIn(mobile);
        return (mobile, api.UserId(mobile));
    }

    /// <summary>A verified payment of the plan by the user that no UserPlan holds yet: the PaymentInit's id.</summary>
    private long AddVerifiedPayment(int userId, Plan plan, string cardNumber) => api.Db(db =>
    {
        // The payment and its verified result are saved in one SaveChanges, and no UserPlan is
        // created. That is the state GetPagedUser lists as an unassigned plan and
        // AssignedPlan(long) turns into a plan.
        var init = new PaymentInit { Amount = plan.Price, UserId = userId, PlanId = plan.Id, CreateDate = DateTime.Now, RedirectUrl = "", TransId = "t" };
        init.PaymentResult.Add(new PaymentResult { Amount = plan.Price, IsVerified = true, CardNumber = cardNumber, CreateDate = DateTime.Now, TrackId = 7 });
        db.Add(init);
        db.SaveChanges();
        // The id is generated by the database and is filled in by SaveChanges.
        return init.Id;
    });

    [Fact]
    public async Task Vouchers_AreAddedPagedReadEditedWithinTheirUseAndDeleted()
    {
        // Two plans let the test check that PlanIds round-trip with more than one entry, and that
        // Edit can drop one.
        var (first, second) = (api.AddPlan("Voucher admin 1", 10_000), api.AddPlan("Voucher admin 2", 20_000));
        var user = await NewUser();
        using var scope = api.Scope();
        var vouchers = scope.Get<IVoucherService>();
        var code = vouchers.GenerateValidVoucher();
        // The padded name checks that Add trims it, since it is read back as "Spring".
        var voucher = new VoucherDto
        {
            Name = " Spring ", Code = code, PlanIds = [first.Id, second.Id], Amount = 15, IsPercentage = true, ValidCountPerUser = 3,
            StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(30)
        };

        vouchers.Add(voucher);
        // With a page size of 1, Single on page 1 asserts that the new voucher is the first item,
        // and page 2 must not repeat it.
        var id = vouchers.GetPaged(new VoucherListQueryModel { Page = 1, PageSize = 1 }).Items.Single(x => x.Code == code).Id;
        Assert.DoesNotContain(vouchers.GetPaged(new VoucherListQueryModel { Page = 2, PageSize = 1 }).Items, x => x.Id == id);
        var read = vouchers.GetById(id);
        Assert.Equal(("Spring", 15, 3), (read.Name, read.Amount, read.ValidCountPerUser));
        Assert.Equal(new[] { first.Id, second.Id }, read.PlanIds.Order());
        // A second Add with the same code throws, so codes stay unique.
        Assert.Throws<Exception>(() => vouchers.Add(voucher));
        // Once the code is taken, the generator returns a different one.
        Assert.NotEqual(code, vouchers.GenerateValidVoucher());

        // Two UserPlan rows tied to the first plan's VoucherPlan record two uses of the voucher by
        // this user.
        api.Db(db =>
        {
            var voucherPlanId = db.Set<VoucherPlan>().Single(x => x.VoucherId == id && x.PlanId == first.Id).Id;
            db.AddRange(Enumerable.Range(0, 2).Select(_ => new UserPlan
                { UserId = user.Id, PlanId = first.Id, VoucherPlanId = voucherPlanId, CreateDate = DateTime.Now, ExpireDate = DateTime.Now }));
            return db.SaveChanges();
        });
        // A ValidCountPerUser of 1 is below the two recorded uses, so Edit refuses it with the
        // asserted message.
        var tooFew = new VoucherDto { Id = id, Name = "Spring", PlanIds = [first.Id], ValidCountPerUser = 1 };
        Assert.Equal("امکان ویرایش تعداد کدتخفیف وجود ندارد.", Assert.Throws<Exception>(() => vouchers.Edit(tooFew)).Message);
        // A count of 2 equals the recorded uses and is accepted. The edit also leaves only the
        // first plan.
        vouchers.Edit(new VoucherDto { Id = id, Name = "Summer", PlanIds = [first.Id], ValidCountPerUser = 2, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(5) });
        var edited = vouchers.GetById(id);
        Assert.Equal(("Summer", 2, first.Id), (edited.Name, edited.ValidCountPerUser, Assert.Single(edited.PlanIds)));

        // After deletion the voucher is absent even from a 1000-item page.
        await vouchers.DeleteVoucher(id);
        Assert.DoesNotContain(vouchers.GetPaged(new VoucherListQueryModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == id);
    }

    [Fact]
    public async Task Reports_TypesAreManagedAndUserReportsStoredReviewedSeenAndPaged()
    {
        // The first video's UniqueId becomes the report's VideoId, and its Title is expected back
        // as VideoTitle.
        var video = api.AddCartoon("Reports " + ApiFixture.NewId()).Video.First();
        var user = await NewUser();
        using var scope = api.Scope();
        var reports = scope.Get<IReportService>();
        var title = "Wrong sound " + ApiFixture.NewId();

        // The trailing space checks that the title is trimmed, since the lookup below matches the
        // bare title.
        await reports.AddReportType(new ReportTypeDto { Title = title + " ", Description = "No sound" });
        var type = (await reports.GetPagedReportType(new ReportTypeQueryDto { Page = 1, PageSize = 1000 })).Items.Single(x => x.Title == title);
        var report = new ReportUserDto { ReportTypeId = type.Id, VideoId = video.UniqueId, Description = " It is silent ", UserId = user.Id };
        // A new type cannot take reports yet. The following SetStatus makes it usable, and the
        // second SetStatus at the end hides it from GetUserReportType again.
        await Assert.ThrowsAsync<Exception>(() => reports.InsertUserReport(report));
        await reports.SetStatus(type.Id);
        await reports.EditReport(new ReportTypeDto { Id = type.Id, Title = title + "!", Description = "Sound" });
        // An unknown video id is refused even for an active type.
        await Assert.ThrowsAsync<Exception>(() => reports.InsertUserReport(new ReportUserDto { ReportTypeId = type.Id, VideoId = "NOSUCH", Description = "x" }));
        await reports.InsertUserReport(report);

        Assert.Contains(await reports.GetUserReportType(), x => x.Id == type.Id && x.Title == title + "!");
        // With a page size of 1, page 1 holds just the report inserted above, so it is listed
        // first. Its description comes back trimmed.
        var stored = (await reports.GetPagedReport(new ReportQueryDto { Page = 1, PageSize = 1 })).Items.Single();
        Assert.Equal(("It is silent", user.Mobile, video.Title, false), (stored.Description, stored.Mobile, stored.VideoTitle, stored.IsSeen));
        // Reviewer 1 is the user whose display name the assertion below expects. The review text
        // is trimmed the same way.
        await reports.AddReportReview(new ReportDto { Id = stored.Id, ReviewerUserId = 1, ReviewDescription = " Fixed " });
        await reports.SetSeen(stored.Id);
        var reviewed = (await reports.GetPagedReport(new ReportQueryDto { Page = 1, PageSize = 1 })).Items.Single();
        Assert.Equal(("Fixed", "کاربر مدیر", true), (reviewed.ReviewDescription, reviewed.ReviewerDisplayName, reviewed.IsSeen));
        // GetSatraReport called with (1, 1) returns only this report, and called with (2, 1) it
        // does not include it.
        Assert.Equal("It is silent", Assert.Single(await reports.GetSatraReport(1, 1)).Description);
        Assert.DoesNotContain(await reports.GetSatraReport(2, 1), x => x.Description == "It is silent");
        await reports.SetStatus(type.Id);
        Assert.DoesNotContain(await reports.GetUserReportType(), x => x.Id == type.Id);
    }

    [Fact]
    public async Task PagedUsers_FilterByEveryFieldAndListUnassignedPlans()
    {
        // The random key goes into both user names, so a Name filter on it matches exactly these
        // two users.
        var key = ApiFixture.NewId();
        var plan = api.AddPlan("Paged users", 30_000);
        var (withPlan, withPayment) = (await NewUser(), await NewUser());
        api.Db(db =>
        {
            // Any UserPlan rows the users already have are cleared, so HasPlan, CurrentPlan and
            // the expiry filter depend only on the rows added here.
            db.Set<UserPlan>().Where(x => x.UserId == withPlan.Id || x.UserId == withPayment.Id).ExecuteDelete();
            db.Set<User>().Where(x => x.Id == withPlan.Id).ExecuteUpdate(x => x.SetProperty(u => u.Name, $"Filter {key} one"));
            db.Set<User>().Where(x => x.Id == withPayment.Id).ExecuteUpdate(x => x.SetProperty(u => u.Name, $"Filter {key} two"));
            // withPlan gets a plan that runs for 10 more days. withPayment only gets the verified
            // payment below, with no plan.
            db.Add(new UserPlan { UserId = withPlan.Id, PlanId = plan.Id, CreateDate = DateTime.Now.AddDays(-1), ExpireDate = DateTime.Now.AddDays(10) });
            return db.SaveChanges();
        });
        var paymentId = AddVerifiedPayment(withPayment.Id, plan, "6037");
        var roleId = api.Db(db => db.Set<Role>().Single(x => x.Name == "user").Id);
        using var scope = api.Scope();
        var users = scope.Get<IUsersService>();
        // Page 1 with a page size of 100 gathers all matches, so the filters alone decide the
        // result.
        int[] Find(UserQueryViewModel query)
        {
            query.Page = 1;
            query.PageSize = 100;
            return users.GetPagedUser(query).Items.Select(x => x.Id).ToArray();
        }

        // withPayment was created second and is listed first.
        Assert.Equal(new[] { withPayment.Id, withPlan.Id }, Find(new UserQueryViewModel { Name = key }));
        Assert.Equal(new[] { withPlan.Id }, Find(new UserQueryViewModel { Mobile = withPlan.Mobile }));
        Assert.Equal(new[] { withPlan.Id }, Find(new UserQueryViewModel { Name = key, HasPlan = true }));
        Assert.Equal(new[] { withPayment.Id }, Find(new UserQueryViewModel { Name = key, HasPlan = false }));
        // A 9 to 11 day window holds withPlan's 10-day expiry and nothing of withPayment.
        Assert.Equal(new[] { withPlan.Id }, Find(new UserQueryViewModel { Name = key, ExpireDateFrom = DateTime.Now.AddDays(9), ExpireDateTo = DateTime.Now.AddDays(11) }));
        // Both users hold the role named "user".
        Assert.Equal(2, Find(new UserQueryViewModel { Name = key, RoleId = roleId }).Length);
        // This mobile belongs to the fixture's admin, and exactly one user matches it.
        Assert.Single(Find(new UserQueryViewModel { Mobile = "09000000000" }));
        // Page 2 with a page size of 1 is the second of the two users, withPlan. TotalItems still
        // counts both, and CurrentPlan shows the plan's title.
        var page = users.GetPagedUser(new UserQueryViewModel { Name = key, Page = 2, PageSize = 1 });
        var listed = page.Items.Single();
        Assert.Equal((2, withPlan.Id, "Paged users"), (page.TotalItems, listed.Id, listed.CurrentPlan));
        // Page 1 is withPayment. Its UnAssignedPlans lists the verified payment under the
        // PaymentInit id, cast to int, while withPlan has none.
        var unassigned = users.GetPagedUser(new UserQueryViewModel { Name = key, Page = 1, PageSize = 1 }).Items.Single().UnAssignedPlans;
        Assert.Equal(((int)paymentId, "Paged users"), (Assert.Single(unassigned).Id, unassigned[0].PlanName));
        Assert.Empty(listed.UnAssignedPlans);

        // Seen by an operator, the admin's mobile returns no users.
        using var operatorScope = api.Scope(withPlan.Id, "operator");
        Assert.Empty(operatorScope.Get<IUsersService>().GetPagedUser(new UserQueryViewModel { Mobile = "09000000000", Page = 1, PageSize = 10 }).Items);
    }

    [Fact]
    public async Task Users_AreEditedDeletedSignedInByPasswordAndListedAsOperators()
    {
        var (user, other) = (await NewUser(), await NewUser());
        api.Db(db =>
        {
            // The operator role is reused if it exists, or created. Because it is attached through
            // UserRole.Role, SaveChanges inserts it along with the link.
            var role = db.Set<Role>().FirstOrDefault(x => x.Name == "operator") ?? new Role { Name = "operator" };
            return db.Add(new UserRole { UserId = user.Id, Role = role, CreateDate = DateTime.Now }).Context.SaveChanges();
        });
        using var scope = api.Scope();
        var users = scope.Get<IUsersService>();

        users.Edit(new UserListViewModel { Id = user.Id, Name = "Operator " + user.Mobile, Gender = 1, BirthDate = new DateTime(1990, 1, 1) });
        users.Delete(other.Id);
        Assert.Contains(users.GetOperatorList(), x => x.Id == user.Id && x.Name == "Operator " + user.Mobile);
        // Even with isAllUser set, the deleted user is not found.
        Assert.False(users.IsExistsUser(other.Mobile, isAllUser: true));

        // These are the admin credentials the fixture seeds.
        var admin = await users.FindUserAsync("09000000000", "admin-test-password");
        // A wrong current password gives false and the message, and nothing changes. The correct
        // one gives true and an empty message, after which only the new password signs in.
        Assert.Equal((false, "Current password is wrong."), await users.ChangePasswordAsync(admin, "wrong", "5678"));
        Assert.Equal((true, ""), await users.ChangePasswordAsync(admin, "admin-test-password", "5678"));
        Assert.Null(await users.FindUserAsync("09000000000", "admin-test-password"));
        Assert.NotNull(await users.FindUserAsync("09000000000", "5678"));
        // The original password is restored so other tests can still sign in as admin.
        await users.ChangePasswordAsync(admin, "5678", "admin-test-password");

        // The value is read after the first update. The second update follows at once and leaves
        // LastVisit unchanged, as the final equality shows.
        await users.UpdateUserLastActivityDateAsync(user.Id);
        var visited = api.Db(db => db.Set<User>().Single(x => x.Id == user.Id).LastVisit);
        await users.UpdateUserLastActivityDateAsync(user.Id);
        Assert.InRange(visited!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.Equal(visited, api.Db(db => db.Set<User>().Single(x => x.Id == user.Id).LastVisit));
        // A scope opened without a user reports user 1 as the current user.
        Assert.Equal(1, users.GetCurrentUserId());
        Assert.Contains(await users.SatraGetUser(1, 1000), x => x.Mobile == user.Mobile);
    }

    [Fact]
    public async Task UnCompletedRegistrations_GetTheirSmsOnceAndCaptchaChecksTheSecret()
    {
        var mobile = ApiFixture.NewMobile();
        // Registration is started but not completed, which makes this mobile a target for the
        // notification.
        await ApiFixture.Register(api.Client(), mobile);
        using var scope = api.Scope();
        var users = scope.Get<IUsersService>();

        // The notification runs twice, but the Single check below proves that only one matching
        // SMS was sent.
        await users.SendUnCompletedRegisterNotify();
        await users.SendUnCompletedRegisterNotify();

        // The text contains "Sara " followed by the mobile.
        Assert.Contains("Sara " + mobile, await ApiFixture.Sms(mobile, text => text.Contains("تکمیل نشده")));
        Assert.Single(StandInHosts.Sms.Sent, x => x.Receptor == mobile && x.Text.Contains("تکمیل نشده"));
        // With the configured secret, "token" passes and an empty token fails.
        Assert.True(users.CaptchaValidation("token"));
        Assert.False(users.CaptchaValidation(""));
        var config = api.Services.GetRequiredService<IConfiguration>();
        // After the secret changes, a new scope is opened so the service is resolved after the
        // change. The same token then fails.
        config["SiteSettings:reCAPTCHA:SecretKey"] = "another";
        try
        {
            using var other = api.Scope();
            Assert.False(other.Get<IUsersService>().CaptchaValidation("token"));
        }
        finally
        {
            // The original secret is restored even if the assertion throws, so later tests see the
            // usual configuration.
            config["SiteSettings:reCAPTCHA:SecretKey"] = "stand-in-secret";
        }
    }

    [Fact]
    public async Task PlansAndPaymentsAdmin_AssignsPlansByHandAndFromPaymentsAndFiltersTransactions()
    {
        var plan = api.AddPlan("Admin assigned", 40_000, days: 15);
        var (user, payer) = (await NewUser(), await NewUser());
        // The users' existing plans are removed, so IsUserActivePlan starts false and each user
        // ends with exactly one UserPlan.
        api.Db(db => db.Set<UserPlan>().Where(x => x.UserId == user.Id || x.UserId == payer.Id).ExecuteDelete());
        // The card number gets a random suffix, so the card filters below match only this payment.
        var paymentId = AddVerifiedPayment(payer.Id, plan, "6219" + ApiFixture.NewId());
        using var scope = api.Scope();
        var (plans, payments) = (scope.Get<IPlanService>(), scope.Get<IPaymentService>());

        Assert.False(plans.IsUserActivePlan(user.Id));
        // One plan is assigned by hand with a description, and another is assigned from the
        // payment id.
        payments.AssignedPlan(new AssignPlanViewModel { UserId = user.Id, PlanId = plan.Id, Description = "Gift" });
        payments.AssignedPlan(paymentId);

        Assert.True(plans.IsUserActivePlan(user.Id));
        Assert.Contains(plans.GetPlans(), x => x.Id == plan.Id && x.Price == 40_000);
        Assert.Equal("Gift", api.Db(db => db.Set<UserPlan>().Single(x => x.UserId == user.Id).Description));
        // A plan assigned from a payment keeps its PaymentId, and each assignment sends an SMS
        // naming the plan.
        Assert.NotNull(api.Db(db => db.Set<UserPlan>().Single(x => x.UserId == payer.Id).PaymentId));
        Assert.Contains("Admin assigned", await ApiFixture.Sms(user.Mobile, text => text.Contains("Admin assigned")));
        Assert.Contains("Admin assigned", await ApiFixture.Sms(payer.Mobile, text => text.Contains("Admin assigned")));

        var card = api.Db(db => db.Set<PaymentResult>().Single(x => x.PaymentInitId == paymentId).CardNumber)!;
        Assert.Equal(1, payments.GetPagedUserTransaction(new PaymentQueryViewModel { UserId = payer.Id, Page = 1, PageSize = 10 }).TotalItems);
        // The card number without its first four characters still finds the payment, so the filter
        // matches part of the number.
        Assert.Equal("Admin assigned", payments.GetPagedUserTransaction(new PaymentQueryViewModel { CardNumber = card[4..], Page = 1, PageSize = 10 }).Items.Single().PlanName);
        // The card filter combined with IsVerified false, or with a FromDate a minute ahead, gives
        // nothing. With matching flags and a date range that covers now, it gives the one payment.
        Assert.Empty(payments.GetPagedUserTransaction(new PaymentQueryViewModel { CardNumber = card, IsVerified = false, Page = 1, PageSize = 10 }).Items);
        Assert.Empty(payments.GetPagedUserTransaction(new PaymentQueryViewModel { CardNumber = card, FromDate = DateTime.Now.AddMinutes(1), Page = 1, PageSize = 10 }).Items);
        Assert.Single(payments.GetPagedUserTransaction(new PaymentQueryViewModel { CardNumber = card, IsVerified = true, FromDate = DateTime.Today, ToDate = DateTime.Now.AddMinutes(1), Page = 1, PageSize = 10 }).Items);
    }
}
