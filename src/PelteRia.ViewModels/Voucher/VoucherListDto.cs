namespace PelteRia.ViewModels.Voucher;

public class VoucherListDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public DateTime CreateDate { get; set; }
    public bool IsGroup { get; set; }
}
