/*
 * Plain settings objects for the application: a connection string, background-task intervals and
 * enable flags, file and backup paths, and nested objects for VOD, video, SMS, payment gateways,
 * reCAPTCHA and a test account. Only TestAccountSetting has logic. It reduces phone numbers to a
 * ten-digit core so that differently written forms of one number compare equal, and it checks a
 * fixed code against a submitted token.
 */
using PelteRia.ViewModels.Vod;

namespace PelteRia.ViewModels;

public class SiteSettings
{
    public string ConnectionString { get; set; }
    public int VideoStatusTimeInterval { get; set; }
    public int UnCompletedRegisterTimeInterval { get; set; }
    public int RemoverTaskInterval { get; set; }
    public int RemainingDaysPlanReminder { get; set; }
    public string RemainingDaysPlanStartTime { get; set; }
    public string RemainingDaysMessage { get; set; }
    public int SiteMapUpdaterStartHour { get; set; }
    public int SiteMapUpdaterStartMinute { get; set; }
    public byte MobileTokenExpireMinutes { get; set; }
    public string[] AllowOriginUrl { get; set; }
    public string StaticFilePath { get; set; }
    public string VideoPath { get; set; }
    public int MaxUseReferrerCode { get; set; }
    public bool AssignFreePlan { get; set; }
    public VodSetting VodSetting { get; set; }
    public VideoSetting VideoSetting { get; set; }
    public SmsApiSetting SmsApiSetting { get; set; }
    /// <summary>
    /// A list, so several gateways can be configured side by side, each told apart by its IPG
    /// value.
    /// </summary>
    public List<PaymentApiSetting> PaymentApiSetting { get; set; }
    public byte TakeNewVideoCount { get; set; }
    public reCAPTCHA reCAPTCHA { get; set; }
    public int TimeoutAttempt { get; set; }
    public string AdminPassword { get; set; }
    
    #region Background Tasks
    public bool EnableVideoStatusTask { get; set; }
    public bool EnableRemoverTask { get; set; }
    public bool EnableRemainingDaysPlanTask { get; set; }
    public bool EnableSiteMapUpdaterTask { get; set; }
    public bool EnableUnCompletedRegisterTask { get; set; }
    public string SitemapPath { get; set; }

    // Backup File Remover Task
    public bool EnableBackupRemoverTask { get; set; }
    public int BackupRemoverTaskInterval { get; set; }
    public string BackupPath { get; set; }
    #endregion


    public TestAccountSetting TestAccount { get; set; }
}

public class reCAPTCHA
{
    public string BaseUrl { get; set; }
    public string SecretKey { get; set; }
}
public class SmsApiSetting
{
    public string LoginTemplate { get; set; }
    public string Url { get; set; }
    public string ApiKey { get; set; }
    public long Sender { get; set; }
}

/// <summary>
/// A review/demo phone number that accepts a fixed verification code
/// instead of a randomly generated one.
///
/// Leaving Mobile or Code empty turns this off entirely.
/// </summary>
public class TestAccountSetting
{
    public string Mobile { get; set; }
    public string Code { get; set; }

    /// <summary>
    /// Both values must hold non-whitespace text. If either is missing, Is and Accepts return false
    /// for every input.
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(Mobile) && !string.IsNullOrWhiteSpace(Code);

    /// <summary>
    /// prefix and leading zero stripped, so "09131234567",
    /// "+989131234567" and "9131234567" are the same number.
    /// </summary>
    public bool Is(string mobile) =>
        IsConfigured && Core(mobile) is not null && Core(mobile) == Core(Mobile);

    /// <summary>
    /// Code is parsed as an int, so a Code of "0123" matches the token 123. A non-numeric Code
    /// makes this always false.
    /// </summary>
    public bool Accepts(string mobile, int token) =>
        Is(mobile) && int.TryParse(Code, out var code) && code == token;

    /// <summary>
    /// Returns the last ten digits of a phone number, or null if what remains is not exactly ten
    /// digits.
    /// </summary>
    private static string Core(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // All non-digit characters, such as '+', spaces and dashes, are dropped before the length
        // checks.
        var digits = new string(value.Where(char.IsDigit).ToArray());
        // A 12-digit string starting with 98 loses those two digits, leaving 10.
        if (digits.Length == 12 && digits.StartsWith("98")) digits = digits[2..];
        // This runs after the 98 check, so an 11-digit string with a leading 0 also ends at 10
        // digits. Other lengths fall through to the null check.
        if (digits.Length == 11 && digits.StartsWith("0")) digits = digits[1..];
        return digits.Length == 10 ? digits : null;
    }
}
