/*
 * Row of table Voucher. Its VoucherPlan rows attach it to plans, and that collection starts empty.
 * Code, GroupId and ExpireDate are optional.
 */
using System;
using System.Collections.Generic;

namespace PelteRia.Entities.Model;

public class Voucher
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Code { get; set; }

    public int? GroupId { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime? ExpireDate { get; set; }

    public virtual ICollection<VoucherPlan> VoucherPlan { get; set; } = new HashSet<VoucherPlan>();
}
