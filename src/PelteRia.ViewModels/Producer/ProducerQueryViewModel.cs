namespace PelteRia.ViewModels.Producer;

public class ProducerQueryViewModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
