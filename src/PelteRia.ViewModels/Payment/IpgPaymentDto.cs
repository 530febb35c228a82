namespace PelteRia.ViewModels.Payment;

public class IpgPaymentDto
{
    public string api_key { get; set; }
    public long order_id { get; set; }
    public string factorNumber { get; set; }
    public long amount { get; set; }
    public string phone { get; set; }
    public string mobile_number { get; set; }
    public string callback { get; set; }
    public string callback_url { get; set; }
}
