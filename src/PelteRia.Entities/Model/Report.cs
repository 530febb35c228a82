/*
 * Holds a user's report on a video, typed by ReportType, plus an optional review by a second user.
 */
using System;

namespace PelteRia.Entities.Model;

public class Report
{
    public int Id { get; set; }

    public int ReportTypeId { get; set; }

    public long VideoId { get; set; }

    public string Description { get; set; } = null!;

    public bool IsSeen { get; set; }

    public int UserId { get; set; }

    public DateTime CreateDate { get; set; }

    /// <summary>
    /// The reviewer fields are all nullable, while the reporting User is required.
    /// </summary>
    public DateTime? ReviewDate { get; set; }

    public int? ReviewerUserId { get; set; }

    public string? ReviewDescription { get; set; }

    public virtual ReportType ReportType { get; set; } = null!;

    public virtual Video Video { get; set; } = null!;

    public virtual User User { get; set; } = null!;

    public virtual User? UserReview { get; set; }
}
