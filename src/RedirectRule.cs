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
        var redirectRule = GlobalVariables.RedirectRule;
        foreach (RedirectRuleModel rdirectrule in redirectRule)
        {
            foreach (string urlold in rdirectrule.UrlOld)
            {
                if ((request.Path.Value + HelperStatic.UrlDecode($"{request.QueryString}")).Contains(urlold))
                {
                    string urlnew = rdirectrule.UrlNew ?? "";
                    if (rdirectrule.TransferQueryString)
                    {
                        urlnew += $"{request.QueryString}";
                    }

                    HttpResponse response = context.HttpContext.Response;
                    switch (rdirectrule.TransferCode)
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
                            response.StatusCode = 451;
                            break;
                    }

                    context.Result = RuleResult.EndResponse;
                    response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Location] = urlnew;
                    return;
                }
            }
        }
    }
}
