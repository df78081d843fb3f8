namespace Common;

public static class GlobalVariables
{
    public static IList<RedirectRuleModel> RedirectRule { get; set; } = new List<RedirectRuleModel>();
}
