namespace PelteRia.ViewModels.Arvan;

public class ArvanMp4RenditionViewModel
{
    public int? Quality { get; set; }
    public string Url { get; set; }
}
