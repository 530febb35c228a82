/*
 * One transaction row: date, amount, verification flag, track id, title and optional voucher name.
 */
using System;

namespace PelteRia.Entities.Model;

public class Sp_GetPagedTransaction
{
    public DateTime CreateDate { get; set; }

    public long Amount { get; set; }

    public bool? IsVerified { get; set; }

    public long? TrackId { get; set; }

    public string Title { get; set; } = null!;

    public string? VoucherName { get; set; }
}
