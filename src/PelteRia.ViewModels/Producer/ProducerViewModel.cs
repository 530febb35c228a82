namespace PelteRia.ViewModels.Producer;

public class ProducerViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
