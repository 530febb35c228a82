namespace PelteRia.ViewModels.Account;

public class VerifyViewModel
{
    public string Mobile { get; set; }
    public int Token { get; set; }
}
