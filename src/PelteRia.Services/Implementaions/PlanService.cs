/*
 * Manages subscription plans: listing plans for sale, recording a user's purchase, checking
 * whether a user's subscription is active, and sending confirmation and reminder data. Some
 * operations call stored procedures through the unit of work, either mapping the returned rows
 * with AutoMapper or reading a typed output parameter after execution. The others query the Plan
 * and UserPlan sets directly with LINQ. The plan and user-plan sets are taken from the unit of
 * work once, in the constructor, and shared by all methods.
 */
using AutoMapper;
using DNTPersianUtils.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels.Plan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteRia.Services.Implementaions
{
    public class PlanService : IPlanService
    {
        #region Constructor

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUnitOfWork _uow;
        private readonly IMapper _mapper;
        private readonly ISmsService _smsService;
        private readonly DbSet<Plan> _plan;
        private readonly DbSet<UserPlan> _userPlan;

        public PlanService(IHttpContextAccessor httpContextAccessor, IUnitOfWork uow, IMapper mapper, ISmsService smsService)
        {
            _httpContextAccessor = httpContextAccessor;
            _uow = uow;
            _mapper = mapper;
            _smsService = smsService;
            _plan = _uow.Set<Plan>();
            _userPlan = _uow.Set<UserPlan>();
        }

        #endregion

        #region Client

        public List<PlanClientViewModel> GetActivePlan(int? voucherPlanId = null)
        {
            string sql = "EXEC GetActivePlan @VoucherPlanId = {0}";
            // A null voucherPlanId is passed straight through as the procedure argument. Result
            // rows are read without change tracking before mapping.
            var result = _uow.Set<Sp_GetActivePlan>().FromSqlRaw(sql, voucherPlanId).AsNoTracking().ToList();

            return _mapper.Map<List<PlanClientViewModel>>(result);
        }

        public PlanClientViewModel GetActivePlanById(int id)
        {
            // Only active plans with no ExitDate match. When no plan matches, null is handed to
            // the mapper.
            var result = _plan.AsNoTracking().Where(x => x.IsActive && x.ExitDate == null && x.Id == id).FirstOrDefault();

            return _mapper.Map<PlanClientViewModel>(result);
        }

        public DateTime AddUserPlan(int userId, int planId, long? paymentId = null, int? voucherPlanId = null, string? description = null)
        {
            // Output parameter that the procedure fills. Its Value is only available after
            // ExecuteSqlCommand returns.
            var expireDate = new SqlParameter()
            {
                ParameterName = "@ExpireDate",
                DbType = System.Data.DbType.DateTime,
                Direction = System.Data.ParameterDirection.Output
            };

            _uow.ExecuteSqlCommand("EXEC InsertUserPlan @PlanId = {0},@PaymentId = {1},@VoucherPlanId = {2},@UserId = {3},@Description = {4},@ExpireDate = {5} output", planId, paymentId, voucherPlanId, userId, description, expireDate);

            // The cast assumes the procedure assigned a date. A database null in the output would
            // make this cast throw.
            return (DateTime)expireDate.Value;
        }

        public PlanClientViewModel GetCurrent()
        {
            // The user id comes from the current request's identity, so this only works inside an
            // authenticated HTTP request.
            var userId = _httpContextAccessor.HttpContext.User.Identity.GetUserId();

            // Picks a subscription whose window contains the current time. The returned Id is the
            // UserPlan id, not the Plan id.
            return _userPlan.AsNoTracking().Include(x => x.Plan).Where(x => x.UserId == userId && x.CreateDate <= DateTime.Now && x.ExpireDate > DateTime.Now).Select(x => new PlanClientViewModel() { Id = x.Id, Title = x.Plan.Title, DurationByDay = x.Plan.DurationByDay }).FirstOrDefault();
        }

        public List<PlanListDto> GetPlans()
        {
            // Only plans that are active, have no ExitDate and are visible are listed, ordered by
            // Id.
            return _plan.AsNoTracking().Where(x => x.IsActive && x.ExitDate == null && x.IsVisible).OrderBy(x => x.Id).Select(x => new PlanListDto()
            {
                Id = x.Id,
                Title = x.Title,
                Price = x.Price
            }).ToList();
        }

        public bool IsUserActivePlan(int userId)
        {
            // Boolean output parameter read back after the procedure runs, the same way as in
            // AddUserPlan.
            var status = new SqlParameter()
            {
                ParameterName = "@Status",
                DbType = System.Data.DbType.Boolean,
                Direction = System.Data.ParameterDirection.Output
            };
            _uow.ExecuteSqlCommand("EXEC IsUserActivePlan @UserId = {0}, @Status = {1} output", userId, status);

            return (bool)status.Value;
        }

        public void ReferrerCodeSendMessage(int userPlanId)
        {
            // Loads the subscription with its plan and user so the SMS text can use the user's
            // name, the plan title and the expiry date.
            var userPlan = _userPlan.Include(x => x.Plan).Include(x => x.User).AsNoTracking().FirstOrDefault(x => x.Id == userPlanId);

            var message = new System.Text.StringBuilder();
            message.AppendLine($"{userPlan.User.Name} عزیز");
            // The expiry date is shown in the Persian calendar via DNTPersianUtils.
            message.AppendLine($"اشتراک {userPlan.Plan.Title} تا تاریخ {userPlan.ExpireDate.ToShortPersianDateTimeString(true)} فعال گردید.");
            message.Append("سامانه نمونه");

            _smsService.SendMessageAsync(userPlan.User.Mobile, message.ToString());
        }

        public List<RemainingDaysPlanViewModel> GetRemainingDaysPlan(int daysLeft)
        {
            string sql = "EXEC GetRemainingDaysPlan @DaysLeft = {0}";
            var result = _uow.Set<Sp_GetRemainingDaysPlan>().FromSqlRaw(sql, daysLeft).ToList();

            return _mapper.Map<List<RemainingDaysPlanViewModel>>(result);
        }

        public void SetSentReminder(int userId, DateTime expireDate)
        {
            // The lookup is tracked, so changing SentReminderDate and calling SaveChanges updates
            // this row. The match uses the exact expiry date, so the caller must pass the same
            // value returned by GetRemainingDaysPlan.
            var userPlan = _userPlan.FirstOrDefault(x => x.UserId == userId && x.ExpireDate == expireDate);

            if (userPlan != null)
            {
                userPlan.SentReminderDate = DateTime.Now;
                _uow.SaveChanges();
            }
        }

        #endregion
    }
}
