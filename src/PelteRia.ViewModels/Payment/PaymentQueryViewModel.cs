namespace PelteRia.ViewModels.Payment;

public class PaymentQueryViewModel
{
    public int? UserId { get; set; }
    public bool? IsVerified { get; set; }
    public string CardNumber { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
