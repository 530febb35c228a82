/*
 * Plan listing, optionally priced with a voucher, and user plan handling. The remaining-days task
 * in Program.cs lists reminders with GetRemainingDaysPlan and marks each one with SetSentReminder
 * after its SMS.
 */
using PelteRia.ViewModels.Plan;

namespace PelteRia.Services.Interfaces;

public interface IPlanService
{
    List<PlanClientViewModel> GetActivePlan(int? voucherPlanId = null);

    PlanClientViewModel GetActivePlanById(int id);

    DateTime AddUserPlan(int userId, int planId, long? paymentId = null, int? voucherPlanId = null, string? description = null);

    PlanClientViewModel GetCurrent();

    List<PlanListDto> GetPlans();

    bool IsUserActivePlan(int userId);

    void ReferrerCodeSendMessage(int userPlanId);

    List<RemainingDaysPlanViewModel> GetRemainingDaysPlan(int daysLeft);

    void SetSentReminder(int userId, DateTime expireDate);
}
