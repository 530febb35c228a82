namespace PelteRia.ViewModels.Payment;

public class PaymentVerifyDto
{
    public int status { get; set; }
}
