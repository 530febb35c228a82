namespace PelteRia.ViewModels.Voucher;

/// <summary>
/// Paging inputs, page number and page size, for a voucher list.
/// </summary>
public class VoucherListQueryModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}
