/*
 * Row of table UserToken. It holds Base64 SHA-256 hashes of an access token and a refresh serial,
 * not the values themselves.
 */
using System;

namespace PelteRia.Entities.Model;

public class UserToken
{
    public int Id { get; set; }

    public int UserId { get; set; }

    public string AccessTokenHash { get; set; } = null!;

    public string RefreshTokenIdHash { get; set; } = null!;

    public DateTime CreateDate { get; set; }

    public virtual User User { get; set; } = null!;
}
