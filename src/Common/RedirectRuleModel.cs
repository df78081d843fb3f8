/*
 * One redirect rule as kept in GlobalVariables.RedirectRule: many old URLs, one new.
 */
namespace Common;

public class RedirectRuleModel
{
    public IList<string> UrlOld { get; set; }
    public string UrlNew { get; set; }
    public bool TransferQueryString { get; set; }
    public int TransferCode { get; set; }
}
