/*
 * Issues a signed access token and a refresh token for a user. CreateJwtTokensAsync loads the
 * user's role names, builds claims from the user and those roles, and signs both tokens with
 * HMAC-SHA256 using the BearerTokens key, issuer and audience. The refresh token carries only a
 * fresh serial and the user id. That serial is also returned, ready for
 * TokenStoreService.AddUserTokenAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class TokenFactoryService : ITokenFactoryService
    {
        private readonly IUnitOfWork _uow;
        /// <summary>
        /// IOptionsSnapshot reads BearerTokens once per scope, so every token created in one
        /// request uses the same values.
        /// </summary>
        private readonly IOptionsSnapshot<BearerTokensOptions> _configuration;

        public TokenFactoryService(IUnitOfWork uow, IOptionsSnapshot<BearerTokensOptions> configuration)
        {
            _uow = uow;
            _configuration = configuration;
        }

        public async Task<JwtTokensData> CreateJwtTokensAsync(User user)
        {
            var options = _configuration.Value;
            // One query joins UserRole to Role and returns only role names. A user with no roles
            // gets no role claims.
            var roles = await _uow.Set<UserRole>().Where(x => x.UserId == user.Id).Select(x => x.Role.Name).ToListAsync();

            // The user id appears twice, as NameIdentifier and as UserData, and each call gets a
            // fresh Jti.
            var claims = new List<Claim>
            {
                new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
                new(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new(ClaimTypes.Name, user.Name ?? user.Mobile),
                new(ClaimTypes.UserData, user.Id.ToString()),
                new(ClaimTypes.MobilePhone, user.Mobile)
            };
            claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));

            // The "N" format gives 32 hex digits with no hyphens.
            var refreshTokenSerial = Guid.NewGuid().ToString("N");
            return new JwtTokensData
            {
                AccessToken = CreateToken(options, claims, options.AccessTokenExpirationMinutes),
                RefreshToken = CreateToken(options, new[] { new Claim(ClaimTypes.SerialNumber, refreshTokenSerial), new Claim(ClaimTypes.UserData, user.Id.ToString()) },
                    options.RefreshTokenExpirationMinutes),
                RefreshTokenSerial = refreshTokenSerial,
                Claims = claims
            };
        }

        /// <summary>
        /// Expiry is now plus expirationMinutes in UTC. With zero clock skew at validation, a
        /// 60-minute token issued at 10:00 UTC stops working at 11:00.
        /// </summary>
        private static string CreateToken(BearerTokensOptions options, IEnumerable<Claim> claims, int expirationMinutes)
        {
            // Built from the UTF-8 bytes of options.Key, just as Program.cs builds its validation
            // key.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(options.Key));
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = options.Issuer,
                Audience = options.Audience,
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddMinutes(expirationMinutes),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            });
        }
    }
}
