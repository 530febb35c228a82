/*
 * Records an issued token pair as a UserToken row holding SHA-256 hashes of the access token and
 * the refresh serial. AddUserTokenAsync only adds the entity to the unit of work, so nothing is
 * written until SaveChanges runs on the same scoped context.
 */
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions
{
    public class TokenStoreService : ITokenStoreService
    {
        private readonly IUnitOfWork _uow;
        private readonly ISecurityService _securityService;

        public TokenStoreService(IUnitOfWork uow, ISecurityService securityService)
        {
            _uow = uow;
            _securityService = securityService;
        }

        public async Task AddUserTokenAsync(User user, string refreshTokenSerial, string accessToken)
        {
            await _uow.Set<UserToken>().AddAsync(new UserToken
            {
                UserId = user.Id,
                AccessTokenHash = _securityService.GetSha256Hash(accessToken),
                RefreshTokenIdHash = _securityService.GetSha256Hash(refreshTokenSerial),
                CreateDate = DateTime.Now
            });
        }
    }
}
