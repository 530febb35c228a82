/*
 * Builds and runs the web host. It binds SiteSettings and BearerTokens and registers the database
 * context, the services, named HTTP clients, JWT bearer authentication, a default CORS policy and
 * three background tasks that SiteSettings switches on. Before serving, one scope creates a
 * missing database, adds stored procedures to a new SQL Server database and seeds data. The
 * request pipeline is then set up in a fixed order.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using PelteRia.ClientApi;
using PelteRia.Data.Context;
using PelteRia.Services.HubClasses;
using PelteRia.Services.Implementaions;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using SqlServerStandIn;
using ZenviZa.Mapper.Profiles;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
static SiteSettings Site(IServiceProvider sp) => sp.GetRequiredService<IOptions<SiteSettings>>().Value;

services.Configure<SiteSettings>(builder.Configuration.GetSection(nameof(SiteSettings)));
services.Configure<BearerTokensOptions>(builder.Configuration.GetSection("BearerTokens"));

services.AddDbContext<TalroVanContext>((sp, options) =>
{
    // The SQL Server stand-in (stubs/SqlServerStandIn) runs where the stand-in settings ask for it.
    if (sp.GetRequiredService<IConfiguration>().GetValue<bool>("UseSqlServerStandIn"))
        options.UseSqlServerStandIn(Site(sp).ConnectionString);
    else
        options.UseSqlServer(Site(sp).ConnectionString);
});
// Resolves to the same scoped context, so within one request, services that take either type share
// one change tracker and one SaveChanges.
services.AddScoped<IUnitOfWork>(sp => sp.GetRequiredService<TalroVanContext>());

services.AddScoped<IDbInitializerService, DbInitializerService>();
services.AddScoped<IUsersService, UsersService>();
services.AddScoped<IMobileTokenService, MobileTokenService>();
services.AddScoped<ISmsService, SmsService>();
services.AddScoped<IPlanService, PlanService>();
services.AddScoped<IPaymentService, PaymentService>();
services.AddScoped<IVoucherService, VoucherService>();
services.AddScoped<ICartoonService, CartoonService>();
services.AddScoped<IAgeService, AgeService>();
services.AddScoped<ISubjectService, SubjectService>();
services.AddScoped<ITagService, TagService>();
services.AddScoped<ILanguageService, LanguageService>();
services.AddScoped<IProducerService, ProducerService>();
services.AddScoped<ISlideShowService, SlideShowService>();
services.AddScoped<IReportService, ReportService>();
services.AddScoped<ISiteMapBuilderService, SiteMapBuilderService>();
services.AddScoped<IDownloadMigrationService, DownloadMigrationService>();
services.AddScoped<IWinAppService, WinAppService>();
services.AddScoped<ITokenStoreService, TokenStoreService>();
services.AddScoped<ITokenFactoryService, TokenFactoryService>();
services.AddScoped<IVodService, VodService>();
services.AddSingleton<ISecurityService, SecurityService>();
services.AddSingleton<IRandomNumberProvider, RandomNumberProvider>();
services.AddSingleton<IArvanManagementService, ArvanManagementService>();

services.AddAutoMapper(config => config.AddMaps(typeof(CartoonProfile).Assembly));
services.AddMemoryCache();
services.AddHttpContextAccessor();
// The factory runs this delegate on each client it creates under this name, so relative request
// paths resolve against the configured base address.
services.AddHttpClient("smsservice", (sp, client) => client.BaseAddress = new Uri(Site(sp).SmsApiSetting.Url));
services.AddHttpClient("payment-service");
services.AddHttpClient("recaptcha", (sp, client) => client.BaseAddress = new Uri(Site(sp).reCAPTCHA.BaseUrl));
services.AddHttpClient("vodservice", (sp, client) =>
{
    client.BaseAddress = new Uri(Site(sp).VodSetting.BaseUrl);
    // TryAddWithoutValidation sends the ApiKey unchecked as the whole Authorization header, so
    // every vodservice request carries it.
    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Site(sp).VodSetting.ApiKey);
});
services.AddHttpClient("downloadhost");

services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
// Issuer, audience and the UTF-8 key bytes must match what TokenFactoryService signs with.
// ClockSkew zero removes the default five-minute allowance, so a token is rejected right at its
// expiry.
services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<IOptions<BearerTokensOptions>>((options, bearerTokens) =>
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = bearerTokens.Value.Issuer,
            ValidAudience = bearerTokens.Value.Audience,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(bearerTokens.Value.Key)),
            ClockSkew = TimeSpan.Zero
        });
services.AddAuthorization();
services.AddCors();
// AllowOriginUrl supplies the allowed origins. With AllowCredentials they must be explicit,
// because ASP.NET Core refuses any-origin together with credentials.
services.AddOptions<CorsOptions>().Configure<IOptions<SiteSettings>>((options, site) => options.AddDefaultPolicy(policy =>
    policy.WithOrigins(site.Value.AllowOriginUrl).AllowAnyHeader().AllowAnyMethod().AllowCredentials()));
services.AddControllers();
services.AddSignalR();

// The background tasks that SiteSettings switches on.
services.AddSingleton(TimeProvider.System);
// Each call adds one ScheduledTask hosted service, built by ActivatorUtilities with the Schedule
// given here. Enabled is checked before each wait, so a task that is off at startup never runs.
void AddTask(string name, Func<SiteSettings, bool> enabled, Func<SiteSettings, DateTimeOffset, bool, TimeSpan> untilRun,
    Func<IServiceProvider, SiteSettings, Task> run) => services.AddSingleton<IHostedService>(sp =>
    ActivatorUtilities.CreateInstance<ScheduledTask>(sp, new ScheduledTask.Schedule(name, enabled, untilRun, run)));
// Runs daily at the configured local hour and minute, the first run included. For example, at
// 14:30 with a start of 02:00, today's 02:00 has passed, so the wait is 11h30m.
AddTask("sitemaps", s => s.EnableSiteMapUpdaterTask,
    (s, now, _) => ScheduledTask.UntilDaily(now, new TimeSpan(s.SiteMapUpdaterStartHour, s.SiteMapUpdaterStartMinute, 0)),
    (scope, _) =>
    {
        // All four builders share one scope. If one throws, the rest are skipped for that run and
        // the failure is logged.
        var sitemaps = scope.GetRequiredService<ISiteMapBuilderService>();
        sitemaps.MainBuilder();
        sitemaps.CartoonBuilder();
        sitemaps.VideoBuilder();
        sitemaps.TagBuilder();
        return Task.CompletedTask;
    });
// first makes the initial wait zero, so this task runs at startup and then every
// UnCompletedRegisterTimeInterval minutes, counted from the end of the previous run.
AddTask("uncompleted registrations", s => s.EnableUnCompletedRegisterTask,
    (s, _, first) => first ? TimeSpan.Zero : TimeSpan.FromMinutes(s.UnCompletedRegisterTimeInterval),
    (scope, _) => scope.GetRequiredService<IUsersService>().SendUnCompletedRegisterNotify());
AddTask("remaining days", s => s.EnableRemainingDaysPlanTask,
    (s, now, _) => ScheduledTask.UntilDaily(now, TimeSpan.Parse(s.RemainingDaysPlanStartTime)),
    async (scope, s) =>
    {
        var (plans, sms) = (scope.GetRequiredService<IPlanService>(), scope.GetRequiredService<ISmsService>());
        foreach (var reminder in plans.GetRemainingDaysPlan(s.RemainingDaysPlanReminder))
        {
            // RemainingDaysMessage takes DaysLeft as {0}. A reminder is recorded only after its
            // send completes, and a send that throws ends the loop for that run.
            await sms.SendMessageAsync(reminder.Mobile, string.Format(s.RemainingDaysMessage, reminder.DaysLeft));
            plans.SetSentReminder(reminder.UserId, reminder.ExpireDate);
        }
    });

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var database = scope.ServiceProvider.GetRequiredService<TalroVanContext>().Database;
    // EnsureCreated returns true only when it has just created the database, so the procedures
    // script runs once, on a new SQL Server database.
    if (database.EnsureCreated() && database.IsSqlServer())
    {
        // A new SQL Server database gets the schema's stored procedures.
        using var script = new StreamReader(typeof(TalroVanContext).Assembly.GetManifestResourceStream("Procedures.sql")!);
        // GO is a batch separator of SQL tools, not T-SQL, so the script is split on lines holding
        // only GO, in any case.
        foreach (var batch in Regex.Split(script.ReadToEnd(), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (!string.IsNullOrWhiteSpace(batch))
                database.ExecuteSqlRaw(batch.Replace("{", "{{").Replace("}", "}}"));
    }
    // Seeding runs on every startup, whether or not the database was just created.
    scope.ServiceProvider.GetRequiredService<IDbInitializerService>().SeedData();
}

// Order matters here. CORS comes before authentication and authorization so protected endpoints
// still get CORS headers, and authentication comes before authorization so the user is known when
// policies are checked.
app.UseStaticFiles();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<TusHub>("/tusHub");

app.Run();
