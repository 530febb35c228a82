/*
 * Row of table Video. Each video belongs to one Cartoon and optionally one Season, and tags,
 * subjects and ratings attach through VideoTag, VideoSubject and RateVideo rows. AccessType is
 * stored as an int. The collections start as empty HashSets, so code can add to them on a new
 * Video without a null check.
 */
using System;
using System.Collections.Generic;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class Video
{
    public long Id { get; set; }

    public int CartoonId { get; set; }

    public int? SeasonId { get; set; }

    public string Title { get; set; } = null!;

    public string? CoverImagePath { get; set; }

    public TimeSpan Duration { get; set; }

    public AccessType AccessType { get; set; }

    public string? VideoId { get; set; }

    public string? HlsUrl { get; set; }

    public long VisitCount { get; set; }

    public bool IsActive { get; set; }

    public bool IsPublished { get; set; }

    public DateTime CreateDate { get; set; }

    public string? UniqueId { get; set; }

    public virtual Cartoon Cartoon { get; set; } = null!;

    public virtual Season? Season { get; set; }

    public virtual ICollection<RateVideo> RateVideo { get; set; } = new HashSet<RateVideo>();

    public virtual ICollection<VideoTag> VideoTag { get; set; } = new HashSet<VideoTag>();

    public virtual ICollection<VideoSubject> VideoSubject { get; set; } = new HashSet<VideoSubject>();
}
