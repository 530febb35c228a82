using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.Payment;

public class BankResultViewModel
{
    public int order_id { get; set; }
    public long amount { get; set; }
    public string id { get; set; }
    public int status { get; set; }
    public long? track_id { get; set; }
    public string card_no { get; set; }
    public string token { get; set; }
    public string factorNumber { get; set; }
    public long? transId { get; set; }
    public string refnumber { get; set; }
    public string trackingCode { get; set; }
    public string cardNumber { get; set; }
    public string paymentDate { get; set; }
    public PaymentGateway? Ipg { get; set; }
}
