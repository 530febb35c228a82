/*
 * Row of table VoucherPlan, tying one Voucher to one Plan with an int Amount, a StartDate to
 * EndDate period and a per-user count. AffectOffPrice is nullable, so null is a third state beside
 * true and false.
 */
using System;

namespace PelteRia.Entities.Model;

public class VoucherPlan
{
    public int Id { get; set; }

    public int VoucherId { get; set; }

    public int PlanId { get; set; }

    public int Amount { get; set; }

    public bool IsPercentage { get; set; }

    public bool? AffectOffPrice { get; set; }

    public int ValidCountPerUser { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExpireDate { get; set; }

    public virtual Voucher Voucher { get; set; } = null!;

    public virtual Plan Plan { get; set; } = null!;
}
