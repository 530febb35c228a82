using PelteRia.ViewModels;
using PelteRia.ViewModels.Plan;
using PelteRia.ViewModels.Voucher;

namespace PelteRia.Services.Interfaces;

public interface IVoucherService
{
    (int VoucherId, int VoucherPlanId) VoucherValidation(string voucher, int? planId = null);

    PlanClientViewModel GetPlanWithVoucher(int planId, int voucherPlanId);

    PagedQueryResult<VoucherListDto> GetPaged(VoucherListQueryModel viewModel);

    string GenerateValidVoucher();

    void Add(VoucherDto model);

    void Edit(VoucherDto model);

    VoucherDto GetById(int id);

    Task DeleteVoucher(int id);
}
