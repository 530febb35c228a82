/*
 * A text message together with the mobile number it belongs to.
 */
namespace PelteRia.ViewModels.User;

public class MessageViewModel
{
    public string Mobile { get; set; }
    public string Message { get; set; }
}
