namespace Common;

/// <summary>
/// The extension forms of the helpers; HelperStatic and Seo hold the plain forms, which files
/// also call bare through using static.
/// </summary>
public static class CommonExtensions
{
    public static bool IsNullOrEmpty(this string text) => HelperStatic.IsNullOrEmpty(text);

    public static string GenerateSlug(this string title) => Seo.GenerateSlug(title);

    public static string RialToTomanFormat(this long rial) => HelperStatic.RialToTomanFormat(rial);

    public static string GroupProductLink(this string url, int id, string titleEn, string title) =>
        HelperStatic.GroupProductLink(url, id, titleEn, title);

    public static string RenameWebP(this string pictures) => HelperStatic.RenameWebP(pictures);

    public static string ReplaceTitleTag(this string title, string titleTypeItem, string cssClass = "", string attributes = "") =>
        HelperStatic.ReplaceTitleTag(title, titleTypeItem, cssClass, attributes);

    public static string StatusReturnString(this int status) => HelperStatic.StatusReturnString(status);
}
