// Stand-in for the DNTPersianUtils.Core package, which no registry here serves: only the members
// the project calls, doing the real work with System.Globalization.PersianCalendar.
using System.Globalization;
using System.Text.RegularExpressions;

namespace DNTPersianUtils.Core;

public static class IranCodesUtils
{
    private static readonly Regex MobileRegex = new(@"^(\+98|0098|98|0)?9\d{9}$", RegexOptions.Compiled);

    public static bool IsValidIranianMobileNumber(this string mobileNumber) =>
        !string.IsNullOrWhiteSpace(mobileNumber) && MobileRegex.IsMatch(mobileNumber.Trim());
}

public static class PersianDateTimeUtils
{
    private static readonly PersianCalendar Calendar = new();

    public static string ToShortPersianDateString(this DateTime dateTime, bool includeHourMinute = false)
    {
        var date = $"{Calendar.GetYear(dateTime):0000}/{Calendar.GetMonth(dateTime):00}/{Calendar.GetDayOfMonth(dateTime):00}";
        return includeHourMinute ? $"{date} {dateTime:HH:mm}" : date;
    }

    public static string? ToShortPersianDateString(this DateTime? dateTime, bool includeHourMinute = false) =>
        dateTime?.ToShortPersianDateString(includeHourMinute);

    public static string ToShortPersianDateTimeString(this DateTime dateTime, bool withHours = false) =>
        dateTime.ToShortPersianDateString(withHours);
}
