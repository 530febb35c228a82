/*
 * User details (name, birth date, mobile, gender) sent together with a reCAPTCHA token and a
 * referrer code.
 */
using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.User;

public class UserViewModel
{
    public string Name { get; set; }
    public DateTime BirthDate { get; set; }
    public string Mobile { get; set; }
    public Gender Gender { get; set; }
    public string RecapchaToken { get; set; }
    public string ReferrerCode { get; set; }
}
