/*
 * Runs the protection service and the redirect middleware in a real service scope. The redirect
 * tests replace GlobalVariables.RedirectRule, push a hand-built request through the whole pipeline
 * with Send, and then read the status and Location header left on the response.
 */
using Common;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer.Tests;

public class ProtectionAndRedirectTests(SiteFixture site) : SiteTest(site)
{
    [Fact]
    public void EncryptedTextDecryptsBackAndForeignTextGivesEmpty()
    {
        var protection = Get<IProtectionProvider>();
        var secret = protection.Encrypt("سبد خرید 12");

        Assert.NotEqual("سبد خرید 12", secret);
        Assert.Equal("سبد خرید 12", protection.Decrypt(secret));
        // Decrypt returns an empty string, not an exception, for text it did not produce, whether
        // plain text or valid Base64 of arbitrary bytes.
        Assert.Equal("", protection.Decrypt("not-encrypted"));
        Assert.Equal("", protection.Decrypt(Convert.ToBase64String([1, 2, 3])));
    }

    [Theory]
    [InlineData(301, true, "/new?id=5")]
    [InlineData(302, false, "/new")]
    [InlineData(307, true, "/new?id=5")]
    [InlineData(410, false, "/new")]
    [InlineData(451, false, "/new")]
    public async Task MatchingRequestEndsWithTheRulesStatusAndLocation(int code, bool transferQuery, string location)
    {
        // The path /section/old contains the rule's /old entry. With transfer on, ?id=5 follows
        // /new, and codes 410 and 451 still set Location.
        GlobalVariables.RedirectRule = [new RedirectRuleModel { UrlOld = ["/gone", "/old"], UrlNew = "/new", TransferQueryString = transferQuery, TransferCode = code }];
        var context = await Send("/section/old", "?id=5");

        Assert.Equal(code, context.Response.StatusCode);
        Assert.Equal(location, context.Response.Headers.Location.ToString());
    }

    [Fact]
    public async Task FirstMatchingRuleDecidesTheRedirect()
    {
        // Both /old and /section occur in /section/old, so list order alone picks the first rule's
        // 301.
        GlobalVariables.RedirectRule =
        [
            new RedirectRuleModel { UrlOld = ["/old"], UrlNew = "/first", TransferCode = 301 },
            new RedirectRuleModel { UrlOld = ["/section"], UrlNew = "/second", TransferCode = 302 }
        ];
        var context = await Send("/section/old", "");

        Assert.Equal(301, context.Response.StatusCode);
        Assert.Equal("/first", context.Response.Headers.Location.ToString());
    }

    [Fact]
    public async Task RuleMatchesOnTheDecodedQueryAndOtherRequestsPassOn()
    {
        // The stored entry holds a literal space, so the request's %20 must be decoded before it
        // matches. The path /other matches nothing and ends at 404.
        GlobalVariables.RedirectRule = [new RedirectRuleModel { UrlOld = ["/p?name=a b"], UrlNew = "/q", TransferCode = 301 }];

        Assert.Equal(301, (await Send("/p", "?name=a%20b")).Response.StatusCode);
        var passed = await Send("/other", "?name=a%20b");
        Assert.Equal(StatusCodes.Status404NotFound, passed.Response.StatusCode);
        Assert.Empty(passed.Response.Headers.Location.ToString());
    }

    private async Task<HttpContext> Send(string path, string query)
    {
        // Taking RequestServices from the test's scope lets the middleware resolve the same scoped
        // services as the test.
        var context = new DefaultHttpContext { RequestServices = ScopeNow.ServiceProvider };
        context.Request.Path = path;
        context.Request.QueryString = new QueryString(query);
        await Site.Pipeline(context);
        return context;
    }
}
