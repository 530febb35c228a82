namespace PelteRia.ViewModels.Plan;

public class RemainingDaysPlanViewModel
{
    public int UserId { get; set; }
    public DateTime ExpireDate { get; set; }
    public int DaysLeft { get; set; }
    public string Mobile { get; set; }
}
