namespace PelteRia.ViewModels.Rate;

public class AvgRateViewModel
{
    public decimal Rate { get; set; }
    public int Qty { get; set; }
}
