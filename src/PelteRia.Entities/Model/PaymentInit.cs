using System;
using System.Collections.Generic;
using PelteRia.Entities.Enums;

namespace PelteRia.Entities.Model;

public class PaymentInit
{
    public long Id { get; set; }

    /// <summary>
    /// long, while Plan.Price is int, so any plan price fits here without overflow.
    /// </summary>
    public long Amount { get; set; }

    public string RedirectUrl { get; set; } = null!;

    public int UserId { get; set; }

    public string Description { get; set; } = null!;

    public DateTime CreateDate { get; set; }

    public string TransId { get; set; } = null!;

    /// <summary>
    /// Null: درگاه پرداخت انتخاب نشده, 0: در حال بررسی, 1: موفقیت پرداخت, 2: خطا در ارجاع به بانک , 3: عدم تایید پرداخت , 4: انصراف از پرداخت
    /// </summary>
    public int? Status { get; set; }

    public string? ErrorCode { get; set; }

    public string? ErrorMessage { get; set; }

    public DateTime? ResponseDate { get; set; }

    /// <summary>
    /// voucherPlanId and PlanId are both nullable, and only PlanId has a navigation (Plan).
    /// </summary>
    public int? voucherPlanId { get; set; }

    public int? PlanId { get; set; }

    public PaymentGateway? Ipg { get; set; }

    public virtual Plan? Plan { get; set; }

    public virtual ICollection<PaymentResult> PaymentResult { get; set; } = new HashSet<PaymentResult>();
}
