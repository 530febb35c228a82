/*
 * A row in a user list: identity, contact, creation date, current plan, gender, birth and expiry
 * dates, and the plans not yet assigned to the user. The Persian birth date is computed on read,
 * not stored.
 */
using DNTPersianUtils.Core;

namespace PelteRia.ViewModels.User;

public class UserListViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Mobile { get; set; }
    public DateTime CreateDate { get; set; }
    public string CurrentPlan { get; set; }
    public byte Gender { get; set; }
    public DateTime? BirthDate { get; set; }
    /// <summary>
    /// Null when BirthDate has no value. Otherwise it is the DNTPersianUtils short Persian date
    /// string for that date.
    /// </summary>
    public string PersianBirthDate => BirthDate.HasValue ? BirthDate.ToShortPersianDateString(true) : null;
    public DateTime? ExpireDate { get; set; }
    public List<UnAssignedPlan> UnAssignedPlans { get; set; }
}

public class UnAssignedPlan
{
    public int Id { get; set; }
    public string PlanName { get; set; }
}
