/*
 * Stores a HashToken string against a mobile number, with a creation time and an optional expiry.
 */
using System;

namespace PelteRia.Entities.Model;

public class MobileToken
{
    public int Id { get; set; }

    public string Mobile { get; set; } = null!;

    public string HashToken { get; set; } = null!;

    public DateTime CreateDate { get; set; }

    public DateTime? ExpireDate { get; set; }
}
