/*
 * Orders plans, handles gateway results and verification, assigns plans by payment id or by
 * request, and pages transactions per user or overall. ValidatePayment pairs a success flag with a
 * nullable gateway.
 */
using PelteRia.Entities.Enums;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Payment;

namespace PelteRia.Services.Interfaces;

public interface IPaymentService
{
    string? OrderPlan(int planId, long amount, int? voucherPlanId = null);

    VandarBankResultDto? VerifyVandarTransaction(string token);

    string? BankResult(BankResultViewModel viewModel);

    void AssignedPlan(long paymentId);

    void AssignedPlan(AssignPlanViewModel viewModel);

    (bool, PaymentGateway?) ValidatePayment(int id, long amount, string transId);

    PagedQueryResult<UserPaymentListViewModel> GetPagedUserTransaction(PaymentQueryViewModel viewModel);

    PagedQueryResult<TransactionPagedViewModel> GetPagedTransaction(PaymentQueryViewModel viewModel);
}
