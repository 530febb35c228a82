/*
 * A user's profile details: name, optional birth date, mobile, gender, days remaining and referrer
 * code.
 */
using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.User;

public class UserProfileViewModel
{
    public string Name { get; set; }
    public DateTime? BirthDate { get; set; }
    public string Mobile { get; set; }
    public Gender Gender { get; set; }
    public int RemainingDays { get; set; }
    public string ReferrerCode { get; set; }
}
