/*
 * Row shape for an active plan listing: title, days, price, optional discount and off prices, and
 * a featured flag.
 */
namespace PelteRia.Entities.Model;

public class Sp_GetActivePlan
{
    public int Id { get; set; }

    public string Title { get; set; } = null!;

    public int DurationByDay { get; set; }

    public int Price { get; set; }

    public int? DiscountPrice { get; set; }

    public int? OffPrice { get; set; }

    public bool? IsFeatured { get; set; }
}
