namespace PelteRia.ViewModels.Plan;

public class PlanListDto
{
    public int Id { get; set; }
    public string Title { get; set; }
    public int Price { get; set; }
}
