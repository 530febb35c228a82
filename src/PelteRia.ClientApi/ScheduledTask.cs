using Microsoft.Extensions.Options;
using PelteRia.ViewModels;

namespace PelteRia.ClientApi;

/// <summary>
/// A background task that SiteSettings switches on and times: while it is on, each run waits for its time and
/// runs in a scope of its own.
/// </summary>
public class ScheduledTask(IServiceScopeFactory scopeFactory, IOptionsMonitor<SiteSettings> settings, TimeProvider time,
    ILogger<ScheduledTask> logger, ScheduledTask.Schedule schedule) : BackgroundService
{
    /// <param name="UntilRun">The wait before a run, from the settings, the local time and whether it is the first run.</param>
    public record Schedule(string Name, Func<SiteSettings, bool> Enabled, Func<SiteSettings, DateTimeOffset, bool, TimeSpan> UntilRun,
        Func<IServiceProvider, SiteSettings, Task> Run);

    /// <summary>
    /// Waits until the next timeOfDay in now's offset, rolling to tomorrow when today's moment is
    /// not later than now. For example, at 14:00 with 03:00 it waits 13 h, and at exactly 03:00 it
    /// waits 24 h.
    /// </summary>
    public static TimeSpan UntilDaily(DateTimeOffset now, TimeSpan timeOfDay)
    {
        var next = new DateTimeOffset(now.Date + timeOfDay, now.Offset);
        return next > now ? next - now : next.AddDays(1) - now;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Enabled is re-read before every pass, so switching it off ends the loop after the
        // pending wait and run.
        for (var first = true; schedule.Enabled(settings.CurrentValue); first = false)
        {
            // Cancellation throws out of the delay and stops the service.
            await Task.Delay(schedule.UntilRun(settings.CurrentValue, time.GetLocalNow(), first), stoppingToken);
            using var scope = scopeFactory.CreateScope();
            // A failed run is only logged, so the next run still happens, and every run gets a
            // fresh scope.
            try
            {
                await schedule.Run(scope.ServiceProvider, settings.CurrentValue);
                logger.LogInformation("Background task {Name} ran.", schedule.Name);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Background task {Name} failed.", schedule.Name);
            }
        }
    }
}
