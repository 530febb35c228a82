namespace PelteRia.ViewModels.Vod;

/// <summary>
/// Generic wrapper holding a single Data payload.
/// </summary>
public class VodResult<T>
{
    public T Data { get; set; }
}
