namespace PelteRia.ViewModels.Plan;

public class PlanClientViewModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public int DurationByDay { get; set; }
    public int Price { get; set; }
    public int? DiscountPrice { get; set; }
    public int? OffPrice { get; set; }
    public bool? IsFeatured { get; set; }
}
