/*
 * Carries the access token, refresh token, refresh token serial and claims together as one result.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace PelteRia.Services.Interfaces
{
    public class JwtTokensData
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string RefreshTokenSerial { get; set; }
        public IEnumerable<Claim> Claims { get; set; }
    }
}
