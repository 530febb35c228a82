/*
 * Issues, stores and checks four-digit login codes for mobile numbers, then activates the user
 * through a database procedure. StoreToken expires the live codes for a number before saving a new
 * one. TokenValidation accepts either a configured test account or the newest unexpired matching
 * code, retires that code, and then calls Activate to get the plan ids. Codes are retired by
 * moving ExpireDate one minute into the past, not by deleting rows. A code counts as live only
 * while its ExpireDate is later than now.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;

namespace PelteRia.Services.Implementaions;

public class MobileTokenService : IMobileTokenService
{
    #region constructor
    private readonly IUnitOfWork _uow;
    private readonly IOptionsSnapshot<SiteSettings> _siteSetting;
    private readonly DbSet<MobileToken> _mobileToken;
    private readonly IRandomNumberProvider _randomNumberProvider;

    public MobileTokenService(IUnitOfWork uow, IOptionsSnapshot<SiteSettings> siteSetting, IRandomNumberProvider randomNumberProvider)
    {
        _uow = uow;
        _siteSetting = siteSetting;
        _mobileToken = _uow.Set<MobileToken>();
        _randomNumberProvider = randomNumberProvider;
    }
    #endregion

    #region methods
    public int CreateToken()
    {
        // The bounds 1000 and 9999 keep the code at four digits.
        return _randomNumberProvider.Next(1000,9999);
    }
    /// <summary>
    /// will return if the newest token of this mobile number has still valid
    /// </summary>
    public (bool result, int timeRemainingToExpireInSeconds) IsActiveToken(string mobile)
    {
        var checkExistingToken = Newest(mobile);
        if (checkExistingToken is null)
            return (false, 0);

        // Newest returns only unexpired codes, but time passes between the query and this line, so
        // the result is clamped to at least 1 second; 90.2 seconds left rounds up to 91.
        var expireInSeconds = (int) Math.Ceiling((checkExistingToken.ExpireDate.Value - DateTime.Now).TotalSeconds);
        return (true, expireInSeconds > 0 ? expireInSeconds : 1);
    }

    public void StoreToken(string mobile, int token)
    {
        // Expire changes tracked entities without saving; the SaveChanges below commits those
        // changes together with the new row.
        Expire(mobile);
        _mobileToken.Add(new MobileToken
        {
            Mobile = mobile,
            HashToken = token.ToString(),
            CreateDate = DateTime.Now,
            ExpireDate = DateTime.Now.AddMinutes(_siteSetting.Value.MobileTokenExpireMinutes)
        });
        _uow.SaveChanges();
    }

    public (bool result, int userPlanId, int newUserPlanId) TokenValidation(string mobile, int token)
    {
        // A configured test account skips the stored-code lookup entirely; when TestAccount is
        // null, the ?? false falls through to the normal check.
        if (_siteSetting.Value.TestAccount?.Accepts(mobile, token) ?? false)
        {
            var (userPlanId, newUserPlanId) = Activate(mobile);
            return (true, userPlanId, newUserPlanId);
        }

        var getToken = _mobileToken.AsQueryable()
            .Where(x => x.Mobile == mobile && x.HashToken == token.ToString() && x.ExpireDate > DateTime.Now)
            .OrderByDescending(x => x.CreateDate)
            .ThenByDescending(x => x.Id)
            .FirstOrDefault();

        if (getToken is null)
            return (false, 0, 0);
        // Expiring the matched code before activation makes it single-use, because a second call
        // with the same code finds no live row and returns (false, 0, 0).
        getToken.ExpireDate = DateTime.Now.AddMinutes(-1);
        _uow.SaveChanges();

        var (resultUserPlanId, resultNewUserPlanId) = Activate(mobile);
        return (true, resultUserPlanId, resultNewUserPlanId);
    }

    private (int userPlanId, int newUserPlanId) Activate(string mobile)
    {
        var newUserPlanId = new SqlParameter
        {
            ParameterName = "@NewUserPlanId", 
            DbType = DbType.Int32,
            Direction = ParameterDirection.Output,
        };
        var userPlanId = new SqlParameter
        {
            ParameterName = "@UserPlanId", 
            DbType = DbType.Int32,
            Direction = ParameterDirection.Output,
        };
        // SetUserActive gets the referrer-code limit and the free-plan flag from settings and
        // fills the two output parameters, which are read only after the command has run.
        _uow.ExecuteSqlCommand(
            "EXEC SetUserActive @Mobile = {0}, @MaxUseReferrerCode = {1}, @IsFreePlan = {2}, @UserPlanId = {3} output, @NewUserPlanId = {4} output",
            mobile,
            _siteSetting.Value.MaxUseReferrerCode,
            _siteSetting.Value.AssignFreePlan,
            userPlanId,
            newUserPlanId
            );
        return ((int) userPlanId.Value, (int) newUserPlanId.Value);
    }

    /// <summary>
    /// retrieve valid token in database
    /// if not exists return null
    /// </summary>
    public string GetValidToken(string mobile)
    {
        return Newest(mobile)?.HashToken;
    }

    private MobileToken Newest(string mobile)
    {
        // Not tracked, because callers only read the row; when two rows share a CreateDate, the
        // higher Id wins.
        return _mobileToken.AsNoTracking().AsQueryable()
            .Where(x => x.Mobile == mobile && x.ExpireDate > DateTime.Now)
            .OrderByDescending(x => x.CreateDate) // order by create in order to get newest record
            .ThenByDescending(x => x.Id) // order by id in order to get newest record
            .FirstOrDefault();
    }

    private void Expire(string mobile)
    {
        // This query is tracked and nothing is saved here, so the caller must call SaveChanges for
        // the expiry to persist.
        foreach (var token in _mobileToken.Where(x => x.Mobile == mobile && x.ExpireDate > DateTime.Now)
                     .ToList())
            token.ExpireDate = DateTime.Now.AddMinutes(-1);
    }
    #endregion
}
