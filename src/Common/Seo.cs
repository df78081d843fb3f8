using System.Text;

namespace Common;

public static class Seo
{
    /// <summary>
    /// A URL slug from a Persian or Latin title: letters and digits lower-cased, every other run of
    /// characters one hyphen.
    /// </summary>
    public static string GenerateSlug(string title)
    {
        var slug = new StringBuilder();
        foreach (var ch in title.Trim().ToLowerInvariant().Replace('ي', 'ی').Replace('ك', 'ک'))
        {
            if (char.IsLetterOrDigit(ch))
                slug.Append(ch);
            else if (slug.Length > 0 && slug[^1] != '-')
                slug.Append('-');
        }

        return slug.ToString().TrimEnd('-');
    }
}
