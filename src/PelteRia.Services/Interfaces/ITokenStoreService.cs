using PelteRia.Entities.Model;

namespace PelteRia.Services.Interfaces;

public interface ITokenStoreService
{
    Task AddUserTokenAsync(User user, string refreshTokenSerial, string accessToken);
}
