using System;

namespace PelteRia.Entities.Model;

/// <summary>
/// ScheduleType and ScheduleSource are plain strings, so values outside the listed ones are not
/// rejected here. As an example, an IntervalSeconds of 3600 gives one run per hour.
/// </summary>
public class ScheduledTaskDefinition
{
    /// <summary>
    /// Identity row id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Registered background job type name (see IBackgroundJob.TaskName).
    /// </summary>
    public string TaskName { get; set; } = null!;

    /// <summary>
    /// Whether the job is eligible to run.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// cron | interval | none.
    /// </summary>
    public string ScheduleType { get; set; } = null!;

    /// <summary>
    /// Linux cron expression (5 fields) when ScheduleType is cron.
    /// </summary>
    public string? Cron { get; set; }

    /// <summary>
    /// Seconds between runs when ScheduleType is interval.
    /// </summary>
    public int? IntervalSeconds { get; set; }

    /// <summary>
    /// database | appsettings. Used to detect first-run seeding.
    /// </summary>
    public string ScheduleSource { get; set; } = null!;

    /// <summary>
    /// Last modification time (UTC).
    /// </summary>
    public DateTime UpdatedAt { get; set; }
}
