/*
 * Pairs a user id and mobile with a plan ExpireDate and DaysLeft.
 */
using System;

namespace PelteRia.Entities.Model;

public class Sp_GetRemainingDaysPlan
{
    public int UserId { get; set; }

    public DateTime ExpireDate { get; set; }

    public int DaysLeft { get; set; }

    public string? Mobile { get; set; }
}
