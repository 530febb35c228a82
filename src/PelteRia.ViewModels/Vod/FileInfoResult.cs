namespace PelteRia.ViewModels.Vod;

/// <summary>
/// File information that exposes only General.Duration, an int.
/// </summary>
public class FileInfoResult
{
    public General General { get; set; }
}

public class General
{
    public int Duration { get; set; }
}
