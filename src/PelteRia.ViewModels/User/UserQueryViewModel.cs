namespace PelteRia.ViewModels.User;

/// <summary>
/// User search filters and paging. HasPlan, the expiry date range and RoleId are nullable, so each
/// can be left without a value.
/// </summary>
public class UserQueryViewModel
{
    public string Name { get; set; }
    public string Mobile { get; set; }
    public bool? HasPlan { get; set; }
    public DateTime? ExpireDateFrom { get; set; }
    public DateTime? ExpireDateTo { get; set; }
    public int? RoleId { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
