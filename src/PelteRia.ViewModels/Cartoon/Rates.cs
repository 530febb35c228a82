namespace PelteRia.ViewModels.Cartoon;

public class Rates
{
    public decimal Rate { get; set; }
    public int Qty { get; set; }
}
