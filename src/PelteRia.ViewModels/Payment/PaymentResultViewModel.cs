namespace PelteRia.ViewModels.Payment;

public class PaymentResultViewModel
{
    public string Id { get; set; }
    public string Link { get; set; }
    public int Status { get; set; }
    public string Token { get; set; }
}
