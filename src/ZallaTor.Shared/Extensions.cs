/*
 * Formatting and text helpers: relative times, ten-digit phone numbers, sentence case,
 * angle-bracket stripping, week starts and a month/day/year date string.
 */
using System.Text.RegularExpressions;

namespace ZallaTor.Shared;

public static class Extensions
{
    public static string ToHumanReadableString(DateTime date)
    {
        var span = DateTime.UtcNow - date.ToUniversalTime();
        // A date in the future gives a negative span, so it also reads "just now".
        if (span.TotalMinutes < 1) return "just now";
        // Values are truncated, so 90 seconds reads "1 minutes ago" and 150 minutes reads "2 hours
        // ago".
        if (span.TotalHours < 1) return $"{(int)span.TotalMinutes} minutes ago";
        if (span.TotalDays < 1) return $"{(int)span.TotalHours} hours ago";
        if (span.TotalDays < 30) return $"{(int)span.TotalDays} days ago";
        // From 30 days on, the date itself is shown in local time.
        return date.ToLocalTime().ToString("MMM d, yyyy");
    }

    public static string? ToPhoneNumber(string? phone) =>
        phone is { Length: 10 } && phone.All(char.IsDigit) ? $"({phone[..3]}) {phone[3..6]}-{phone[6..]}" : phone;

    public static string SentenceCase(string? text) =>
        string.IsNullOrEmpty(text) ? string.Empty : char.ToUpper(text[0]) + text[1..].ToLower();

    /// <summary>
    /// Strips only &lt; and &gt; and trims the result; null becomes an empty string.
    /// </summary>
    public static string Sanitize(this string? text) => Regex.Replace(text ?? string.Empty, "[<>]", string.Empty).Trim();

    public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek) =>
        date.Date.AddDays(-(((int)date.DayOfWeek - (int)startOfWeek + 7) % 7));

    public static string UI_FormatDate(this DateTime date) => date.ToString("MM/dd/yyyy");
}
