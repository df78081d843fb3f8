using System.Net;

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
}
