using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Data.Context;
using PelteRia.Entities.Enums;
using PelteRia.Entities.Model;

namespace PelteRia.Tests;

/// <summary>
/// Starts the stand-in hosts in this process and the client API through its own Program.cs, with the
/// stand-in settings pointed at them and at a new stand-in database.
/// </summary>
public class ApiFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("pelteria-tests-").FullName;
    public WebApplication Hosts { get; private set; } = null!;
    /// <summary>
    /// Valid only after Hosts has started: the hosts bind to port 0, so the real port is known only
    /// once the server listens.
    /// </summary>
    public string HostsUrl => Hosts.Urls.First() + "/";

    public async Task InitializeAsync()
    {
        Hosts = StandInHosts.Hosts.Build(new[]
        {
            "--urls", "http://127.0.0.1:0", "--RecaptchaSecret", "stand-in-secret", "--ArvanVideos", Path.Combine(Folder, "arvan-videos.json"),
            "--ArvanApiKey", "stand-in-arvan-key", "--FetchKey", "test-fetch-key", "--DownloadFolder", Path.Combine(Folder, "download-host")
        });
        await Hosts.StartAsync();
        // Reading Server builds and starts the API now, which runs ConfigureWebHost; this must
        // come after the hosts start, since that reads HostsUrl and Hosts is null before.
        _ = Server;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Production");
        // Images the API saves land under Folder, which is where CatalogueTests' Saved looks for
        // them.
        builder.UseSetting(WebHostDefaults.WebRootKey, Folder);
        builder.ConfigureAppConfiguration((context, config) => config
            .AddJsonFile(Path.Combine(context.HostingEnvironment.ContentRootPath, "appsettings.StandIn.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["SiteSettings:ConnectionString"] = $"Data Source={Folder}/standin.db",
                ["SiteSettings:SmsApiSetting:Url"] = HostsUrl,
                ["SiteSettings:PaymentApiSetting:0:Url"] = HostsUrl,
                ["SiteSettings:PaymentApiSetting:1:Url"] = HostsUrl.TrimEnd('/'),
                ["SiteSettings:VodSetting:BaseUrl"] = HostsUrl,
                ["SiteSettings:reCAPTCHA:BaseUrl"] = HostsUrl,
                ["DownloadHostSetting:BaseUrl"] = HostsUrl.TrimEnd('/'),
                ["DownloadHostSetting:FetchKey"] = "test-fetch-key",
                ["SiteSettings:SitemapPath"] = Path.Combine(Folder, "sitemap"),
                ["SiteSettings:AdminPassword"] = "admin-test-password",
            }));
        // As a startup filter its middleware is placed ahead of the API's own pipeline.
        builder.ConfigureServices(services => services.AddSingleton<IStartupFilter, RemoteAddressFilter>());
    }

    /// <summary>
    /// One counter feeds both mobiles and client addresses; Interlocked keeps each increment unique
    /// across threads.
    /// </summary>
    private static int _lastNumber;

    /// <summary>A new mobile number, and a new address to send from (the API limits requests per address).</summary>
    public static string NewMobile() => $"0912{Interlocked.Increment(ref _lastNumber):0000000}";

    public HttpClient Client(string? token = null, string? address = null)
    {
        // Redirects are not followed, so tests see the 3xx status itself.
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        client.DefaultRequestHeaders.Add(RemoteAddressFilter.Header, address ?? $"127.1.{Interlocked.Increment(ref _lastNumber) % 250}.{_lastNumber / 250 % 250}");
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static async Task<JsonElement> Json(HttpResponseMessage response) => await response.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Each registration uses the same birth date and gender and the name "Sara " plus the mobile;
    /// a null referrer code is sent as JSON null.
    /// </summary>
    public static Task<HttpResponseMessage> Register(HttpClient client, string mobile, string? referrerCode = null, string route = "user/register") =>
        client.PostAsJsonAsync("api/Account/" + route,
            new { name = "Sara " + mobile, mobile, birthDate = "2018-03-21", gender = 2, referrerCode });

    /// <summary>The last message the SMS stand-in received for the mobile that matches, waiting for it a while.</summary>
    public static async Task<string> Sms(string mobile, Func<string, bool>? match = null)
    {
        for (var i = 0; i < 50; i++, await Task.Delay(100))
            lock (StandInHosts.Sms.Sent)
                if (StandInHosts.Sms.Sent.LastOrDefault(m => m.Receptor == mobile && (match?.Invoke(m.Text) ?? true)) is { } message)
                    return message.Text;
        throw new TimeoutException("No SMS for " + mobile);
    }

    /// <summary>Registers a new user (with a referrer's code) and verifies the code sent: the access token.</summary>
    public async Task<string> SignIn(string? mobile = null, string? referrerCode = null)
    {
        var client = Client();
        mobile ??= NewMobile();
        (await Register(client, mobile, referrerCode)).EnsureSuccessStatusCode();
        var response = await client.PostAsJsonAsync("api/Account/user/token/verify", new { mobile, token = int.Parse(await Sms(mobile)) });
        // Both EnsureSuccessStatusCode calls throw on a failed step, so callers get a token or an
        // exception.
        response.EnsureSuccessStatusCode();
        return (await Json(response)).GetProperty("data").GetString()!;
    }

    /// <summary>
    /// The first six hex characters of a new GUID in its hyphen-free form.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString("N")[..6];

    /// <summary>Puts a cartoon into the database with a new language, producer, subject, age and tag, a season and two videos.</summary>
    public Cartoon AddCartoon(string title, bool isMovie = false, bool isActive = true, DateTime? createDate = null) => Db(db =>
    {
        // Every row shares one creation time, so a caller can order a cartoon before or after
        // others by passing createDate.
        var now = createDate ?? DateTime.Now;
        var cartoon = new Cartoon
        {
            Title = title, OrigName = title + " (original)", Description = "About " + title, UniqueId = NewId(), IsActive = isActive,
            IsMovie = isMovie, CreateDate = now, ReleaseDate = now.AddYears(-1), CoverImagePath = "/images/cover/" + title + ".jpg",
            Language = new Language { Name = "Language " + title }, Producer = new Producer { Name = "Producer " + title, CreateDate = now }
        };
        cartoon.CartoonSubject.Add(new CartoonSubject
            { CreateDate = now, Subject = new Subject { Name = "Subject " + title, Title = title, UniqueId = NewId(), IsActive = true, CreateDate = now } });
        cartoon.CartoonAge.Add(new CartoonAge
            { CreateDate = now, Age = new Age { Name = "Age " + title, Title = title, UniqueId = NewId(), IsActive = true, CreateDate = now } });
        cartoon.CartoonTag.Add(new CartoonTag { CreateDate = now, Tag = new Tag { Name = "Tag " + title, UniqueId = NewId(), CreateDate = now } });
        // UserId 1 is the same id Scope signs in with by default.
        var season = new Season { Caption = "Season 1", UserId = 1, IsActive = true, Order = 1, UniqueId = NewId(), CreateDate = now };
        cartoon.Season.Add(season);
        // Two free, published, active videos with visit counts 10 and 20, a total of 30 that
        // CartoonTests expects.
        for (var i = 1; i <= 2; i++)
            cartoon.Video.Add(new Video
            {
                Title = $"{title} episode {i}", Season = season, IsActive = true, IsPublished = true, VisitCount = 10 * i, CreateDate = now,
                UniqueId = NewId(), VideoId = Guid.NewGuid().ToString(), Duration = TimeSpan.FromMinutes(7), AccessType = AccessType.Free,
                CoverImagePath = $"/images/video/{i}.jpg", HlsUrl = $"https://cdn.example/{i}.m3u8"
            });
        // Adding the root adds the whole new graph; SaveChanges fills in the ids, so the returned
        // objects and their navigations stay readable after the scope is gone.
        db.Add(cartoon);
        db.SaveChanges();
        return cartoon;
    });

    public Plan AddPlan(string title, int price, int days = 30, bool isActive = true, int? offPrice = null) => Db(db =>
    {
        var plan = new Plan
        {
            Name = title, Title = title, Price = price, OffPrice = offPrice, DurationByDay = days, IsActive = isActive, IsVisible = true,
            UserId = 1, CreateDate = DateTime.Now
        };
        db.Add(plan);
        db.SaveChanges();
        return plan;
    });

    /// <summary>A scope of the program's own services, on a request signed in as that user (the admin by default).</summary>
    public IServiceScope Scope(int userId = 1, string role = "admin")
    {
        // The caller owns the scope and must dispose it.
        var scope = Services.CreateScope();
        // Services that read the current request through IHttpContextAccessor see this one:
        // UserData carries the user id, Role the role, and the address is loopback.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.UserData, userId.ToString()), new Claim(ClaimTypes.Role, role) }, "Test")),
            Connection = { RemoteIpAddress = IPAddress.Loopback }
        };
        return scope;
    }

    /// <summary>
    /// Only the user with no ExitDate counts; Single throws if there is none or more than one.
    /// </summary>
    public int UserId(string mobile) => Db(db => db.Set<User>().Single(x => x.Mobile == mobile && x.ExitDate == null).Id);

    /// <summary>
    /// A new scope and context per call, disposed on return, so the query must run inside; an
    /// IQueryable handed back unexecuted would fail when enumerated later.
    /// </summary>
    public T Db<T>(Func<TalroVanContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<TalroVanContext>());
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        // Both servers are stopped first, then the folder holding their files is deleted.
        await Hosts.DisposeAsync();
        await base.DisposeAsync();
        Directory.Delete(Folder, true);
    }

    private class RemoteAddressFilter : IStartupFilter
    {
        public const string Header = "X-Test-Remote-Address";

        /// <summary>
        /// The middleware is added before next(app), so it runs ahead of the API's own middleware.
        /// </summary>
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                // A missing or unparsable header leaves the test server's address as it was.
                if (IPAddress.TryParse(context.Request.Headers[Header], out var address))
                    context.Connection.RemoteIpAddress = address;
                return nextMiddleware(context);
            });
            next(app);
        };
    }
}

public static class ScopeExtensions
{
    public static T Get<T>(this IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();
}

/// <summary>
/// xUnit gives every class in the api collection this one fixture and does not run their tests in
/// parallel.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
