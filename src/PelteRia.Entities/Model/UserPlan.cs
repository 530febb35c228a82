/*
 * Row of table UserPlan, tying one User to one Plan with an ExpireDate. PaymentId and
 * VoucherPlanId are optional, and SentReminderDate stays null until it is set.
 */
using System;

namespace PelteRia.Entities.Model;

public class UserPlan
{
    public int Id { get; set; }

    public int UserId { get; set; }

    public int PlanId { get; set; }

    public long? PaymentId { get; set; }

    public int? VoucherPlanId { get; set; }

    public string? Description { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime ExpireDate { get; set; }

    public DateTime? SentReminderDate { get; set; }

    public virtual User User { get; set; } = null!;

    public virtual Plan Plan { get; set; } = null!;
}
