/*
 * Checks the program's scheduled tasks by starting extra copies of the API with the sitemap,
 * uncompleted-registration and plan-reminder tasks switched on and a clock set just before their
 * 10:00 start. It prepares users for the reminder and registration tasks, runs the program twice
 * on the same database, and expects each text to be sent only once and the sitemap file to be
 * written.
 */
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Entities.Model;

namespace PelteRia.Tests;

[Collection("api")]
public class BackgroundTaskTests(ApiFixture api)
{
    /// <summary>The clock the program's background tasks read, set to a given local time.</summary>
    private class ShiftedTime(DateTimeOffset now) : TimeProvider
    {
        /// <summary>
        /// The shift is fixed when built, so the clock keeps ticking from the given moment: built
        /// at 15:00 for 09:59:59.5, it takes 5 hours and half a second off every reading.
        /// </summary>
        private readonly TimeSpan _shift = now - DateTimeOffset.Now;

        public override DateTimeOffset GetUtcNow() => base.GetUtcNow() + _shift;
    }

    [Fact]
    public async Task Tasks_RunWhenSwitchedOnAndDueAndTextEachUserOnce()
    {
        // Registered but never verified, for the uncompleted-registration task.
        var uncompleted = ApiFixture.NewMobile();
        await ApiFixture.Register(api.Client(), uncompleted);
        var (ending, later) = (ApiFixture.NewMobile(), ApiFixture.NewMobile());
        await api.SignIn(ending);
        await api.SignIn(later);
        var plan = api.AddPlan("Reminded", 1);
        api.Db(db =>
        {
            var (endingId, laterId) = (db.Set<User>().Single(x => x.Mobile == ending).Id, db.Set<User>().Single(x => x.Mobile == later).Id);
            // Any plans these two already have are removed, so each keeps only the plan added
            // below: one ending in 2 days, one in 20.
            db.Set<UserPlan>().Where(x => x.UserId == endingId || x.UserId == laterId).ExecuteDelete();
            db.Add(new UserPlan { UserId = endingId, PlanId = plan.Id, CreateDate = DateTime.Now.AddDays(-28), ExpireDate = DateTime.Now.AddDays(2) });
            db.Add(new UserPlan { UserId = laterId, PlanId = plan.Id, CreateDate = DateTime.Now, ExpireDate = DateTime.Now.AddDays(20) });
            return db.SaveChanges();
        });
        var sitemap = Path.Combine(api.Folder, "sitemap", "Sitemap_Cartoons.xml.gz");
        // Deleted so that finding it after the run shows the task wrote it.
        File.Delete(sitemap);
        bool Reminded() => api.Db(db => db.Set<UserPlan>().Any(x => x.User.Mobile == ending && x.SentReminderDate != null));

        for (var run = 0; run < 2; run++)
        {
            // Each run is a new program on the same database, disposed at the end of the loop
            // body; its clock starts half a second before 10:00 so the tasks fall due at once.
            await using var program = api.WithWebHostBuilder(builder => builder
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["SiteSettings:EnableSiteMapUpdaterTask"] = "true", ["SiteSettings:SiteMapUpdaterStartHour"] = "10",
                    ["SiteSettings:SiteMapUpdaterStartMinute"] = "0", ["SiteSettings:EnableUnCompletedRegisterTask"] = "true",
                    ["SiteSettings:EnableRemainingDaysPlanTask"] = "true", ["SiteSettings:RemainingDaysPlanStartTime"] = "10:00"
                }))
                .ConfigureTestServices(services => services.AddSingleton<TimeProvider>(new ShiftedTime(DateTime.Today.AddHours(10).AddSeconds(-0.5)))));
            _ = program.Server;
            // Waits up to about five seconds; in the second run both conditions already hold, so
            // the one-second pause below is what leaves a due task time to text again.
            for (var i = 0; i < 50 && !(Reminded() && File.Exists(sitemap)); i++)
                await Task.Delay(100);
            await Task.Delay(1000);
        }

        Assert.True(Reminded());
        Assert.True(File.Exists(sitemap));
        // Single proves the second run did not remind the ending user again, while the plan 20
        // days off gets no reminder at all.
        Assert.Single(StandInHosts.Sms.Sent, x => x.Receptor == ending && x.Text.Contains("روز تا پایان اشتراک"));
        Assert.DoesNotContain(StandInHosts.Sms.Sent, x => x.Receptor == later && x.Text.Contains("روز تا پایان اشتراک"));
        Assert.Single(StandInHosts.Sms.Sent, x => x.Receptor == uncompleted && x.Text.Contains("تکمیل نشده"));
    }
}
