/*
 * URL rewrite rule that answers the first request matching a configured redirect entry with that
 * entry's status code and a Location header, then ends the response. Entries come from
 * GlobalVariables.RedirectRule and are scanned in order, each with its list of old URL fragments.
 * Requests matching none pass through untouched.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Rewrite;
using Common;

namespace ServiceLayer;

public class RedirectRule : IRule
{
    public RedirectRule() { }

    public void ApplyRule(RewriteContext context)
    {
        var request = context.HttpContext.Request;
        foreach (RedirectRuleModel rule in GlobalVariables.RedirectRule)
        {
            foreach (string urlOld in rule.UrlOld)
            {
                // This is a substring test on the path plus the query string passed through
                // HelperStatic.UrlDecode: with path /shop/a and query ?x=1, an old URL of /shop
                // matches.
                if ((request.Path.Value + HelperStatic.UrlDecode($"{request.QueryString}")).Contains(urlOld))
                {
                    string urlNew = rule.UrlNew ?? "";
                    if (rule.TransferQueryString)
                    {
                        // A non-empty QueryString already starts with its question mark, so it is
                        // appended as it is.
                        urlNew += $"{request.QueryString}";
                    }

                    HttpResponse response = context.HttpContext.Response;
                    // Codes other than these five leave the response status unchanged, and the
                    // Location header is still set below.
                    switch (rule.TransferCode)
                    {
                        case 301:
                            response.StatusCode = StatusCodes.Status301MovedPermanently;
                            break;
                        case 302:
                            response.StatusCode = StatusCodes.Status302Found;
                            break;
                        case 307:
                            response.StatusCode = StatusCodes.Status307TemporaryRedirect;
                            break;
                        case 410:
                            response.StatusCode = StatusCodes.Status410Gone;
                            break;
                        case 451:
                            response.StatusCode = StatusCodes.Status451UnavailableForLegalReasons;
                            break;
                    }

                    context.Result = RuleResult.EndResponse;
                    response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Location] = urlNew;
                    return;
                }
            }
        }
    }
}
