namespace PelteRia.ViewModels.Video;

public class Option
{
    public string profile { get; set; }
    public int bframe { get; set; }
    public bool cabac { get; set; }
}
