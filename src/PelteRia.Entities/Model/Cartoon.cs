/*
 * Describes a cartoon and connects it to its language, producer and owning user. It also reaches
 * the age, subject, tag, season, video, watermark, rating, bookmark and slide show rows that point
 * back to it.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Cartoon
{
    public int Id { get; set; }

    public string Title { get; set; } = null!;

    public short LanguageId { get; set; }

    public int ProducerId { get; set; }

    public DateTime ReleaseDate { get; set; }

    public string? CoverImagePath { get; set; }

    public string? Description { get; set; }

    public TimeSpan? AvgEpisodeTime { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// An optional Guid, unlike the int keys used elsewhere on this class.
    /// </summary>
    public Guid? AcChannelId { get; set; }

    public int? UserId { get; set; }

    public DateTime CreateDate { get; set; }

    public string? UniqueId { get; set; }

    public string? BgImage { get; set; }

    public bool? IsMovie { get; set; }

    public string? OrigName { get; set; }

    /// <summary>
    /// Language and Producer are non-nullable yet start as null through null!, so they hold null
    /// until assigned or loaded.
    /// </summary>
    public virtual Language Language { get; set; } = null!;

    public virtual Producer Producer { get; set; } = null!;

    public virtual User? User { get; set; }

    /// <summary>
    /// Each collection starts as an empty HashSet, so a new Cartoon never has a null list to add
    /// to.
    /// </summary>
    public virtual ICollection<CartoonAge> CartoonAge { get; set; } = new HashSet<CartoonAge>();

    public virtual ICollection<CartoonSubject> CartoonSubject { get; set; } = new HashSet<CartoonSubject>();

    public virtual ICollection<CartoonTag> CartoonTag { get; set; } = new HashSet<CartoonTag>();

    public virtual ICollection<Season> Season { get; set; } = new HashSet<Season>();

    public virtual ICollection<Video> Video { get; set; } = new HashSet<Video>();

    public virtual ICollection<WaterMark> WaterMark { get; set; } = new HashSet<WaterMark>();

    public virtual ICollection<RateCartoon> RateCartoon { get; set; } = new HashSet<RateCartoon>();

    public virtual ICollection<BookmarkCartoon> BookmarkCartoon { get; set; } = new HashSet<BookmarkCartoon>();

    public virtual ICollection<SlideShow> SlideShow { get; set; } = new HashSet<SlideShow>();
}
