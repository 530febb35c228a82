using System.Net;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Json;
using System.Text.Json;
using PelteRia.Entities.Model;
using static PelteRia.Tests.ApiFixture;

namespace PelteRia.Tests;

[Collection("api")]
public class AccountTests(ApiFixture api)
{
    [Fact]
    public async Task Register_AddsAnInactiveUserAndTextsTheCode()
    {
        // Each route gets its own new mobile, so the single UserRole row looked up below belongs
        // to that route's registration alone.
        foreach (var route in new[] { "user/register", "mobile/user/register" })
        {
            var mobile = ApiFixture.NewMobile();
            var response = await ApiFixture.Register(api.Client(), mobile, route: route);

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            // A fresh code gives data = 120; the login test expects a value from 1 to 120 when a
            // live code is asked for again.
            Assert.Equal(120, (await Json(response)).GetProperty("data").GetInt32());
            Assert.Matches(@"^\d{4}$", await ApiFixture.Sms(mobile));
            // Projects to Tuple rather than a tuple literal because a C# expression tree cannot
            // hold a tuple literal; ToValueTuple then lets it compare with the expected pair, and
            // Single fails if the user got more than one role.
            Assert.Equal((false, "user"), api.Db(db => db.Set<UserRole>().Where(x => x.User.Mobile == mobile)
                .Select(x => new Tuple<bool, string>(x.User.IsActive, x.Role.Name)).Single().ToValueTuple()));
        }
    }

    [Fact]
    public async Task Register_RefusesBadMobilesAndUnknownReferrers()
    {
        var client = api.Client();
        // All three calls share one client and so one address, staying below the sixth request,
        // which the rate-limit test shows is refused from one address.
        Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Register(client, "abc")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Register(client, "08123456789")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Register(client, ApiFixture.NewMobile(), "NOSUCH")).StatusCode);
    }

    [Fact]
    public async Task Login_TextsACodeOnceWhileItIsLive()
    {
        foreach (var route in new[] { "user/login", "mobile/user/login" })
        {
            var mobile = ApiFixture.NewMobile();
            await api.SignIn(mobile);
            var client = api.Client();
            // A number that never registered gets the non-standard status 432.
            var unknown = await client.PostAsJsonAsync("api/Account/" + route, new { mobile = ApiFixture.NewMobile() });
            Assert.Equal(432, (int)unknown.StatusCode);

            var first = await client.PostAsJsonAsync("api/Account/" + route, new { mobile });
            var second = await client.PostAsJsonAsync("api/Account/" + route, new { mobile });

            // The first login texts a code and answers 201; the second, while that code is live,
            // answers 200 instead.
            Assert.Equal(HttpStatusCode.Created, first.StatusCode);
            Assert.Equal(HttpStatusCode.OK, second.StatusCode);
            Assert.InRange((await Json(second)).GetProperty("data").GetInt32(), 1, 120);
        }
    }

    [Fact]
    public async Task ResendToken_TextsANewCodeOnlyOnceTheLastExpired()
    {
        var mobile = ApiFixture.NewMobile();
        var client = api.Client();
        await ApiFixture.Register(client, mobile);
        var firstCode = await ApiFixture.Sms(mobile);

        // Right after registration the code is still live, so resend answers 200.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Account/user/token/resend", new { mobile })).StatusCode);
        // ExecuteUpdate writes straight to the database, moving the code's expiry a minute into
        // the past so the next resend treats it as expired.
        api.Db(db => db.Set<MobileToken>().Where(x => x.Mobile == mobile).ExecuteUpdate(x => x.SetProperty(t => t.ExpireDate, DateTime.Now.AddMinutes(-1))));
        // With the old code expired, resend answers 201; with the registration text that makes the
        // two messages counted below.
        Assert.Equal(HttpStatusCode.Created, (await client.PostAsJsonAsync("api/Account/mobile/user/token/resend", new { mobile })).StatusCode);

        Assert.Equal(2, StandInHosts.Sms.Sent.Count(m => m.Receptor == mobile));
        // Resend for a number that never registered is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Account/user/token/resend", new { mobile = ApiFixture.NewMobile() })).StatusCode);
    }

    [Fact]
    public async Task VerifyToken_ActivatesGivesFreePlansToUserAndReferrerAndReturnsTokens()
    {
        // Makes sure a free plan exists before anyone signs in; the || skips the insert when one
        // is there, and > 0 only turns SaveChanges' count into the bool the lambda must return.
        api.Db(db => db.Set<Plan>().Any(x => x.IsFree) || db.Set<Plan>().Add(new Plan
        {
            Name = "free", Title = "Free week", DurationByDay = 7, IsFree = true, IsActive = true, CreateDate = DateTime.Now
        }).Context.SaveChanges() > 0);
        var referrer = ApiFixture.NewMobile();
        // The referrer signs in after the free plan exists, so its own verification gives it one
        // plan and the referral below a second.
        await api.SignIn(referrer);
        var code = api.Db(db => db.Set<User>().Single(x => x.Mobile == referrer).ReferrerCode);
        var mobile = ApiFixture.NewMobile();
        var client = api.Client();
        await ApiFixture.Register(client, mobile, code);

        // A token of 1 is expected to be wrong and gives 401, and the right code still verifies
        // after it.
        var wrong = await client.PostAsJsonAsync("api/Account/user/token/verify", new { mobile, token = 1 });
        var right = await client.PostAsJsonAsync("api/Account/mobile/user/token/verify", new { mobile, token = int.Parse(await ApiFixture.Sms(mobile)) });

        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Equal(HttpStatusCode.OK, right.StatusCode);
        var tokens = await Json(right);
        // data holds the access token, which SignIn also returns, and message a second token,
        // asserted only to differ from it.
        Assert.NotEqual(tokens.GetProperty("data").GetString(), tokens.GetProperty("message").GetString());
        // The free plan's title is looked for in a text to the new user and one to the referrer;
        // the match passes over the code messages.
        Assert.Contains("Free week", await ApiFixture.Sms(mobile, text => text.Contains("Free week")));
        Assert.Contains("Free week", await ApiFixture.Sms(referrer, text => text.Contains("Free week")));
        Assert.Equal(2, api.Db(db => db.Set<UserPlan>().Count(x => x.User.Mobile == referrer)));
        Assert.True(api.Db(db => db.Set<User>().Single(x => x.Mobile == mobile).IsActive));
    }

    [Fact]
    public async Task Profile_IsReadAndEditedWithTheAccessToken()
    {
        var client = api.Client(await api.SignIn());

        var profile = await Json(await client.GetAsync("api/Account/user/profile"));
        var edit = await client.PutAsJsonAsync("api/Account/user/profile", new { name = "Dara", birthDate = "2017-05-01", gender = 1 });
        var edited = await Json(await client.GetAsync("api/Account/user/profile"));

        Assert.StartsWith("Sara", profile.GetProperty("name").GetString());
        Assert.Equal(HttpStatusCode.OK, edit.StatusCode);
        Assert.Equal(("Dara", 1, "2017-05-01T00:00:00"), (edited.GetProperty("name").GetString(), edited.GetProperty("gender").GetInt32(),
            edited.GetProperty("birthDate").GetString()));
        Assert.Equal(profile.GetProperty("mobile").GetString(), edited.GetProperty("mobile").GetString());
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Client().GetAsync("api/Account/user/profile")).StatusCode);

        var admin = api.Client();
        // The admin number logs in and verifies with its texted code like any other user.
        await admin.PostAsJsonAsync("api/Account/user/login", new { mobile = "09000000000" });
        var verified = await admin.PostAsJsonAsync("api/Account/user/token/verify", new { mobile = "09000000000", token = int.Parse(await ApiFixture.Sms("09000000000")) });
        var adminProfile = await Json(await api.Client((await Json(verified)).GetProperty("data").GetString()).GetAsync("api/Account/user/profile"));
        Assert.Equal(("کاربر مدیر", JsonValueKind.Null), (adminProfile.GetProperty("name").GetString(), adminProfile.GetProperty("birthDate").ValueKind));
    }

    [Fact]
    public async Task RateLimit_RefusesTheFourthCallForAMobileAndTheSixthFromAnAddress()
    {
        var mobile = ApiFixture.NewMobile();
        var statuses = new List<HttpStatusCode>();
        // Four registrations of one mobile, each from a new client and so a new address, so only
        // the per-mobile limit applies: three pass and the fourth gets 429.
        for (var i = 0; i < 4; i++)
            statuses.Add((await ApiFixture.Register(api.Client(), mobile)).StatusCode);
        var client = api.Client();
        // Six logins from one client with unregistered mobiles: five get 432 and the sixth meets
        // the per-address limit.
        for (var i = 0; i < 6; i++)
            statuses.Add((await client.PostAsJsonAsync("api/Account/user/login", new { mobile = ApiFixture.NewMobile() })).StatusCode);

        Assert.Equal(new[] { HttpStatusCode.Created, HttpStatusCode.Created, HttpStatusCode.Created, HttpStatusCode.TooManyRequests },
            statuses.Take(4));
        Assert.Equal(Enumerable.Repeat((HttpStatusCode)432, 5).Append(HttpStatusCode.TooManyRequests), statuses.Skip(4));

        // Each mobile route gets a new mobile and fresh addresses and is posted the registration
        // body four times; only the fourth call is refused.
        foreach (var route in new[] { "mobile/user/register", "mobile/user/login", "mobile/user/token/resend", "mobile/user/token/verify" })
        {
            var other = ApiFixture.NewMobile();
            var codes = new List<HttpStatusCode>();
            for (var i = 0; i < 4; i++)
                codes.Add((await ApiFixture.Register(api.Client(), other, route: route)).StatusCode);
            Assert.DoesNotContain(HttpStatusCode.TooManyRequests, codes.Take(3));
            Assert.Equal(HttpStatusCode.TooManyRequests, codes[3]);
        }
    }
}
