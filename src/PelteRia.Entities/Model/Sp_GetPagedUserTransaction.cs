/*
 * One transaction in a user's list, with card number, verification, amount, plan name and track
 * id.
 */
using System;

namespace PelteRia.Entities.Model;

public class Sp_GetPagedUserTransaction
{
    public DateTime CreateDate { get; set; }

    public string? CardNumber { get; set; }

    public bool IsVerified { get; set; }

    public long Amount { get; set; }

    public string PlanName { get; set; } = null!;

    public long? TrackId { get; set; }
}
