/*
 * Creates, stores and checks int codes kept per mobile number. The tuple results report success
 * together with the remaining seconds or plan ids.
 */
namespace PelteRia.Services.Interfaces;

public interface IMobileTokenService
{
    int CreateToken();

    (bool result, int timeRemainingToExpireInSeconds) IsActiveToken(string mobile);

    void StoreToken(string mobile, int token);

    (bool result, int userPlanId, int newUserPlanId) TokenValidation(string mobile, int token);

    string GetValidToken(string mobile);
}
