namespace PelteRia.ViewModels.Voucher;

/// <summary>
/// A voucher's name, a single Code alongside a list of Codes, the plan ids it applies to, its
/// amount, the IsPercentage flag, per-user count and start and end dates.
/// </summary>
public class VoucherDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public List<string> Codes { get; set; }
    public List<int> PlanIds { get; set; }
    public int Amount { get; set; }
    public bool IsPercentage { get; set; }
    public int ValidCountPerUser { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
