/*
 * Process-wide settings kept in static properties, so every caller shares one copy; RedirectRule
 * starts as an empty list, the rest null or zero.
 */
namespace Common;

public static class GlobalVariables
{
    public static string SiteName { get; set; }
    public static string Logo { get; set; }
    public static string LogoWebP { get; set; }
    public static int AddressBar { get; set; }
    public static string VAPID_Subject { get; set; }
    public static string VAPID_PublicKey { get; set; }
    public static string VAPID_PrivateKey { get; set; }
    public static IList<RedirectRuleModel> RedirectRule { get; set; } = new List<RedirectRuleModel>();
}
