using PelteRia.Entities.Model;
using PelteRia.ViewModels;
using PelteRia.ViewModels.User;

namespace PelteRia.Services.Interfaces;

public interface IUsersService
{
    Task<User> FindUserAsync(int userId);

    User FindUserByMobile(string mobile);

    Task<User> FindUserAsync(string username, string password);

    Task UpdateUserLastActivityDateAsync(int userId);

    int GetCurrentUserId();

    Task<User> GetCurrentUserAsync();

    Task<(bool, string)> ChangePasswordAsync(User user, string currentPassword, string newPassword);

    void Register(UserViewModel viewModel);

    bool IsExistsUser(string mobile, bool isAllUser = false);

    List<GetOperatorViewModel> GetOperatorList();

    UserProfileViewModel GetProfile(int userId);

    void EditProfile(EditUserViewModel viewModel);

    bool CaptchaValidation(string token);

    PagedQueryResult<UserListViewModel> GetPagedUser(UserQueryViewModel viewModel);

    void Edit(UserListViewModel viewModel);

    void Delete(int id);

    bool IsValidReferrerCode(string code);

    string GenerateReferrerCode();

    Task SendUnCompletedRegisterNotify();

    Task<List<SatraUserDto>> SatraGetUser(int page, int pageSize);
}
