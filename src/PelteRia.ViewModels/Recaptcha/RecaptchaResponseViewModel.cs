namespace PelteRia.ViewModels.Recaptcha;

public class RecaptchaResponseViewModel
{
    public bool success { get; set; }
}
