namespace PelteRia.ViewModels.Account;

public class ClientLoginViewModel
{
    public string Mobile { get; set; }
}
