using System.Net;

namespace Common;

public static class HelperStatic
{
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
}
