namespace PelteRia.ViewModels.Payment;

public class AssignPlanViewModel
{
    public int UserId { get; set; }
    public int PlanId { get; set; }
    public string Description { get; set; }
}
