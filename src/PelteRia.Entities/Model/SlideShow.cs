/*
 * Describes one slide: target Url, three image sizes, button text, order and active flag. It may
 * point to a cartoon, a video, or neither.
 */
using System;

namespace PelteRia.Entities.Model;

public class SlideShow
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string Url { get; set; } = null!;

    public int? CartoonId { get; set; }

    public long? VideoId { get; set; }

    public string? ImageLargePath { get; set; }

    public string? ImageMediumPath { get; set; }

    public string? ImageSmallPath { get; set; }

    public string? AltText { get; set; }

    public string? ButtonText { get; set; }

    public int? Order { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreateDate { get; set; }

    /// <summary>
    /// CreateBy and DeleteBy are long, whereas user ids on other rows are int.
    /// </summary>
    public long CreateBy { get; set; }

    public DateTime? DeleteDate { get; set; }

    public long? DeleteBy { get; set; }

    public virtual Cartoon? Cartoon { get; set; }

    public virtual Video? Video { get; set; }
}
