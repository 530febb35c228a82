using PelteRia.Entities.Model;

namespace PelteRia.Services.Interfaces;

public interface ITokenFactoryService
{
    Task<JwtTokensData> CreateJwtTokensAsync(User user);
}
