/*
 * Manages discount vouchers and their per-plan VoucherPlan rows through one unit of work. A stored
 * procedure checks a code for the current user and returns a voucher id and a voucher-plan id.
 * GetPlanWithVoucher then prices a plan with a plan id and a voucher-plan id. No method here
 * deletes rows: removing a plan from a voucher or deleting the voucher sets ExpireDate, and reads
 * of plan rows keep only those without one.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Plan;
using PelteRia.ViewModels.Voucher;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class VoucherService : IVoucherService
    {
        private readonly IUnitOfWork _uow;
        private readonly DbSet<Plan> _plan;
        private readonly DbSet<Voucher> _voucher;
        private readonly DbSet<VoucherPlan> _voucherPlan;
        private readonly DbSet<UserPlan> _userPlan;
        private readonly IHttpContextAccessor _context;

        public VoucherService(IUnitOfWork uow, IHttpContextAccessor context)
        {
            _context = context;
            _uow = uow;
            _voucherPlan = _uow.Set<VoucherPlan>();
            _plan = _uow.Set<Plan>();
            _voucher = _uow.Set<Voucher>();
            _userPlan = _uow.Set<UserPlan>();
        }

        /// <summary>
        /// Runs the VoucherValidation procedure with the code, the optional plan id and the
        /// signed-in user's id (or null for an anonymous request). It returns the two ids the
        /// procedure writes to its output parameters.
        /// </summary>
        public (int VoucherId,int VoucherPlanId) VoucherValidation(string voucher, int? planId = null)
        {
            var voucherPlanId = new SqlParameter
            {
                ParameterName = "@VoucherPlanId",
                DbType = DbType.Int32,
                Direction = ParameterDirection.Output
            };

            var voucherId = new SqlParameter
            {
                ParameterName = "@VoucherId",
                DbType = DbType.Int32,
                Direction = ParameterDirection.Output
            };

            // The placeholders are filled by position from the argument array below. That array
            // must stay in the order: code, plan id, VoucherId, VoucherPlanId, user id.
            var query = "EXEC [dbo].[VoucherValidation] @Voucher = {0},@PlanId = {1},@VoucherId = {2} OUTPUT,@VoucherPlanId = {3} OUTPUT,@UserId = {4}";

            _uow.ExecuteSqlCommand(query, new object[] { voucher, planId, voucherId,voucherPlanId, _context.HttpContext.User.Identity.IsAuthenticated ? _context.HttpContext.User.Identity.GetUserId() : (int?)null });

            // The values are read only after the command has run. If the procedure leaves an
            // output unset, Value holds DBNull and the int cast throws.
            return ((int)voucherId.Value,(int)voucherPlanId.Value);
        }

        /// <summary>
        /// Prices a live plan (ExitDate null) with one of its voucher-plan rows. If either row is
        /// not found, reading its members throws.
        /// </summary>
        public PlanClientViewModel GetPlanWithVoucher(int planId, int voucherPlanId)
        {
            var voucherPlan = _voucherPlan.AsNoTracking().FirstOrDefault(x => x.PlanId == planId && x.Id == voucherPlanId);
            var plan = _plan.AsNoTracking().FirstOrDefault(x => x.Id == planId && x.ExitDate == null);
           
            // DiscountPrice starts from OffPrice when AffectOffPrice is true and from Price
            // otherwise. It subtracts a fixed Amount, or Amount/100 of that base for a percentage.
            // With Price 100000 and OffPrice 80000, 10 percent on OffPrice gives 72000, and a
            // fixed 5000 on Price gives 95000. The final 0 is reached only when IsPercentage is
            // neither true nor false.
            return new PlanClientViewModel
            {
                Id = plan.Id,
                Title = plan.Title,
                DurationByDay = plan.DurationByDay,
                Price = plan.Price,
                DiscountPrice = voucherPlan.IsPercentage == false && voucherPlan.AffectOffPrice != true
                                ? plan.Price - voucherPlan.Amount
                                : voucherPlan.IsPercentage == false && voucherPlan.AffectOffPrice == true 
                                ? plan.OffPrice - voucherPlan.Amount
                                : voucherPlan.IsPercentage == true && voucherPlan.AffectOffPrice != true
                                ? plan.Price - (plan.Price * voucherPlan.Amount / 100)
                                : voucherPlan.IsPercentage == true && voucherPlan.AffectOffPrice == true
                                ? plan.OffPrice - (plan.OffPrice * voucherPlan.Amount / 100)
                                : 0
            };
        }

        /// <summary>
        /// Lists top-level vouchers (no GroupId, no ExpireDate), newest first. TotalItems counts
        /// the filtered set before paging. Page is 1-based, so page 3 with PageSize 10 skips 20
        /// rows. IsGroup is true when any voucher names this one as its GroupId.
        /// </summary>
        public PagedQueryResult<VoucherListDto> GetPaged(VoucherListQueryModel viewModel)
        {
            var result = new PagedQueryResult<VoucherListDto>();
            var query = _voucher.Where(x => x.GroupId == null && !x.ExpireDate.HasValue);
            result.TotalItems = query.Count();
            result.Items = query
                .OrderByDescending(x => x.CreateDate)
                .Skip((viewModel.Page - 1) * viewModel.PageSize).Take(viewModel.PageSize)
                .Select(x => new VoucherListDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    Code=x.Code,
                    CreateDate = x.CreateDate,
                    IsGroup = _voucher.Any(c => c.GroupId == x.Id)
                }).ToList();
            return result;
        }

        /// <summary>
        /// Draws 6-character ids until one matches no stored Code, with one query per attempt.
        /// Expired vouchers count as taken.
        /// </summary>
        public string GenerateValidVoucher()
        {
            string uniqueId;
            do
            {
                uniqueId = ExtensionMethods.GenerateRandonUniqueId(6);
            } while (_voucher.Any(x => x.Code == uniqueId));
            return uniqueId;
        }

        public void Add(VoucherDto model)
        {
            // A blank Code makes the method do nothing.
            if (!string.IsNullOrWhiteSpace(model.Code))
            {
                // The trimmed code is checked against every stored voucher, expired ones included.
                // A match throws.
                var isExist = _voucher.Any(x => x.Code == model.Code.Trim());
                if (isExist)
                {
                    throw new Exception("کد تخفیف وارد شده نامعتبر است");
                }

                var voucher = new Voucher()
                {
                    Name = model.Name.Trim(),
                    Code = model.Code.Trim(),
                    CreateDate = DateTime.Now
                };
                // Each plan id gets its own row with the same amount, type, per-user count and
                // dates. A repeated id yields repeated rows.
                foreach(int planId in model.PlanIds)
                {
                    voucher.VoucherPlan.Add(new VoucherPlan()
                    {
                        PlanId = planId,
                        Amount = model.Amount,
                        IsPercentage = model.IsPercentage,
                        ValidCountPerUser = model.ValidCountPerUser,
                        StartDate = model.StartDate,
                        EndDate = model.EndDate,
                        CreateDate = DateTime.Now
                    });
                }
                _voucher.Add(voucher);
                _uow.SaveChanges();
            }
        }

        /// <summary>
        /// Updates an active voucher. Rows for plans no longer listed are expired, and existing
        /// rows of listed plans get the new count and dates. Plans without a row get new rows.
        /// Amount and IsPercentage are set only on new rows.
        /// </summary>
        public void Edit(VoucherDto model)
        {

            // The filtered Include loads only active plan rows. A missing or expired voucher
            // throws.
            var value = _voucher.Include(x => x.VoucherPlan.Where(c => c.ExpireDate == null)).Where(x => x.Id == model.Id && x.ExpireDate == null).FirstOrDefault();
            if (value == null)
            {
                throw new Exception("موردی یافت نشد.");
            }

            var currentPlans = value.VoucherPlan.Where(x => !model.PlanIds.Contains(x.PlanId)).ToList();
            if (currentPlans.Any())
            {
                currentPlans.ForEach(x => x.ExpireDate = DateTime.Now);
                // The expiries are saved before the voucher is read again with the same filter, so
                // a later throw in the loop does not undo them.
                _uow.SaveChanges();
                value = _voucher.Include(x => x.VoucherPlan.Where(c => c.ExpireDate == null)).Where(x => x.Id == model.Id && x.ExpireDate == null).FirstOrDefault();

            }
            value.Name = model.Name.Trim();
            foreach (var planId in model.PlanIds)
            {
                var planEntity = value.VoucherPlan.FirstOrDefault(x => x.PlanId == planId);
                if (planEntity != null)
                {
                    // Editing is refused when more UserPlan rows already use this voucher plan
                    // than the new count allows. With 3 uses, a count of 3 passes and a count of 2
                    // throws.
                    if(_userPlan.Count(x=>x.VoucherPlanId == planEntity.Id) > model.ValidCountPerUser)
                    {
                        throw new Exception("امکان ویرایش تعداد کدتخفیف وجود ندارد.");
                    }
                    planEntity.ValidCountPerUser = model.ValidCountPerUser;
                    planEntity.StartDate = model.StartDate;
                    planEntity.EndDate = model.EndDate;
                }
                else
                {
                    value.VoucherPlan.Add(new VoucherPlan()
                    {
                        PlanId = planId,
                        Amount = model.Amount,
                        IsPercentage = model.IsPercentage,
                        ValidCountPerUser = model.ValidCountPerUser,
                        StartDate = model.StartDate,
                        EndDate = model.EndDate,
                        CreateDate = DateTime.Now
                    });
                }
            }
            // The name, the row updates and the new rows are committed together.
            _uow.SaveChanges();

        }

        /// <summary>
        /// Reads a voucher by id whatever its ExpireDate, with only its active plan rows. It
        /// returns null when the voucher has no Code.
        /// </summary>
        public VoucherDto GetById(int id)
        {

            var voucher = _voucher.AsNoTracking()
                .Include(x => x.VoucherPlan.Where(c => c.ExpireDate == null))
                .Where(x => x.Id == id).FirstOrDefault();

            if (voucher == null)
                throw new Exception("موردی یافت نشد");

            if (!string.IsNullOrEmpty(voucher.Code))
            {
                // Shared values come from the first active row, since Add writes the same values
                // to every row. With no active rows this is null and reading it throws.
                var voucherPlan = voucher.VoucherPlan.FirstOrDefault();
                return new VoucherDto
                {
                    Id = voucher.Id,
                    Name = voucher.Name,
                    Code = voucher.Code,
                    Amount = voucherPlan.Amount,
                    IsPercentage = voucherPlan.IsPercentage,
                    StartDate = voucherPlan.StartDate,
                    EndDate = voucherPlan.EndDate,
                    ValidCountPerUser = voucherPlan.ValidCountPerUser,
                    PlanIds = voucher.VoucherPlan.Select(x=>x.PlanId).ToList()
                };
            }
            return null;
        }

        /// <summary>
        /// Soft-deletes a voucher. An unknown id returns without error.
        /// </summary>
        public async Task DeleteVoucher(int id)
        {
            var entity = await _voucher.Include(x=>x.VoucherPlan).FirstOrDefaultAsync(x => x.Id == id);
            if (entity == null)
                return;

            entity.ExpireDate = DateTime.Now;
            // Only rows not yet expired are stamped, so rows that Edit expired earlier keep their
            // date.
            entity.VoucherPlan.Where(x => !x.ExpireDate.HasValue).ToList().ForEach(x => x.ExpireDate = DateTime.Now);

            await _uow.SaveChangesAsync();
        }
    }
}
