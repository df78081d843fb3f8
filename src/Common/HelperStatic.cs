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

    public static bool IsNullOrEmpty(string text)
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
    public static string RialToTomanFormat(long rial)
    {
        return RialToTomanFormat((double)rial);
    }

    public static string RialToTomanFormat(long? rial)
    {
        return RialToTomanFormat(rial ?? 0);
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
        return "/groupproduct?id=" + id + "&title=" + Seo.GenerateSlug(titleEn ?? title);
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

    /// <summary>
    /// A card's title in the heading tag that the template asks for (h2, h3, span...), with its
    /// class and further attributes; the plain title when no tag is given.
    /// </summary>
    public static string ReplaceTitleTag(string title, string titleTypeItem, string cssClass = "", string attributes = "")
    {
        if (string.IsNullOrEmpty(titleTypeItem))
            return WebUtility.HtmlEncode(title);
        return $"<{titleTypeItem} class='{cssClass}' {attributes}>{WebUtility.HtmlEncode(title)}</{titleTypeItem}>";
    }

    /// <summary>
    /// A price row's status in words.
    /// </summary>
    public static string StatusReturnString(int status)
    {
        return status switch
        {
            0 => "موجود",
            1 => "ناموجود",
            2 => "توقف فروش",
            3 => "به زودی",
            _ => ""
        };
    }

    /// <summary>
    /// A stored post text ready for a card: line breaks as HTML breaks.
    /// </summary>
    public static string TextPostReplace(string text)
    {
        return (text ?? "").Replace("\r\n", "<br>").Replace("\n", "<br>");
    }

    public static string RemoveImgText(string html)
    {
        return Regex.Replace(html ?? "", "<img[^>]*>", "", RegexOptions.IgnoreCase);
    }
}
