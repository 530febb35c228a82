namespace PelteRia.ViewModels.Payment;

public class VandarBankResultDto
{
    public int status { get; set; }
    public string amount { get; set; }
    public string factorNumber { get; set; }
    public long? transId { get; set; }
    public string refnumber { get; set; }
    public string cardNumber { get; set; }
    public string paymentDate { get; set; }
}
