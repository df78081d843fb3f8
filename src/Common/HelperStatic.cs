using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Common;

public static class HelperStatic
{
    private static readonly HttpClient HttpClient = new();

    public static void CheckArgumentIsNull(object o, string name)
    {
        if (o == null)
            throw new ArgumentNullException(name);
    }

    /// <summary>
    /// An HTTP GET of an address whose query is already escaped; the answer's body.
    /// </summary>
    public static string WebApiGet(string url)
    {
        return HttpClient.GetStringAsync(url).GetAwaiter().GetResult();
    }

    public static bool IsNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static string UrlDecode(string text)
    {
        return WebUtility.UrlDecode(text);
    }

    public static string HtmlDecode(string text)
    {
        return WebUtility.HtmlDecode(text);
    }

    /// <summary>
    /// A price in rials as tomans, with thousands separators: 125000 gives "12,500".
    /// </summary>
    public static string RialToTomanFormat(this long rial)
    {
        return RialToTomanFormat((double)rial);
    }

    public static string RialToTomanFormat(double rial)
    {
        return Math.Round(rial / 10).ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The WebP copy's path of a picture: the same name with the .webp extension.
    /// </summary>
    public static string RenameWebP(string pictures)
    {
        return pictures == null ? null : Path.ChangeExtension(pictures, ".webp");
    }

    public static string GroupProductLink(string url, int id, string titleEn, string title)
    {
        if (!string.IsNullOrEmpty(url))
            return "/" + url.TrimStart('/');
        return "/groupproduct?id=" + id + "&title=" + (titleEn ?? title)?.GenerateSlug();
    }

    public static string DeletTagHtml(string html)
    {
        return HtmlDecode(Regex.Replace(html ?? "", "<[^>]*>", " ")).Trim();
    }

    public static string SubstringTo(string text, int length)
    {
        return text == null || text.Length <= length ? text : text[..length];
    }

    /// <summary>
    /// A comment's time in Persian: how long ago within a month, else its Persian calendar date.
    /// </summary>
    public static string WaveTime(DateTimeOffset dateTime)
    {
        var ago = DateTimeOffset.UtcNow - dateTime;
        if (ago.TotalMinutes < 1)
            return "لحظاتی پیش";
        if (ago.TotalHours < 1)
            return (int)ago.TotalMinutes + " دقیقه پیش";
        if (ago.TotalDays < 1)
            return (int)ago.TotalHours + " ساعت پیش";
        if (ago.TotalDays < 30)
            return (int)ago.TotalDays + " روز پیش";
        var calendar = new PersianCalendar();
        return $"{calendar.GetYear(dateTime.DateTime)}/{calendar.GetMonth(dateTime.DateTime):00}/{calendar.GetDayOfMonth(dateTime.DateTime):00}";
    }

    public static string ReplaceNullText(string text)
    {
        return text ?? "";
    }

    public static string ReplaceNullTextToZero(string text)
    {
        return string.IsNullOrEmpty(text) ? "0" : text;
    }

    /// <summary>
    /// The discount as a percent of the price before it, rounded to 2 decimals.
    /// </summary>
    public static double PercentDiscountAll(double price, double priceDiscountAll)
    {
        return Math.Round(priceDiscountAll * 100 / price, 2);
    }
}
