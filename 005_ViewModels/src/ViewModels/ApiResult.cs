namespace PelteRia.ViewModels;

public class ApiResult<T>
{
    public string message { get; set; }
    public T Data { get; set; }
}
