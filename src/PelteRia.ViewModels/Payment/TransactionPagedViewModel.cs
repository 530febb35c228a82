namespace PelteRia.ViewModels.Payment;

public class TransactionPagedViewModel
{
    public DateTime CreateDate { get; set; }
    public long Amount { get; set; }
    public bool? IsVerified { get; set; }
    public long? TrackId { get; set; }
    public string Title { get; set; }
    public string VoucherName { get; set; }
}
