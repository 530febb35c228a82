namespace PelteRia.ViewModels.Payment;

public class UserPaymentListViewModel
{
    public DateTime CreateDate { get; set; }
    public string CardNumber { get; set; }
    public bool IsVerified { get; set; }
    public long Amount { get; set; }
    public string PlanName { get; set; }
    public long? TrackId { get; set; }
}
