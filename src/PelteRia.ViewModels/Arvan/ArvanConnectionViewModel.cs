namespace PelteRia.ViewModels.Arvan;

public class ArvanConnectionViewModel
{
    public bool Ok { get; set; }
    public int? StatusCode { get; set; }
    public string Error { get; set; }
    public DateTime CheckedAt { get; set; }
    public bool Cached { get; set; }
}
