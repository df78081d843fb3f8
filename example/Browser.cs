using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace Example;

/// <summary>
/// Carries the cookies that one response sets into the next request, as a browser does. Each
/// request gets its own service scope, as in the web application.
/// </summary>
public class Browser
{
    public Dictionary<string, string> Cookies { get; } = new();

    public HttpContext Request(IServiceProvider services, string path = "/")
    {
        var scope = services.CreateScope();
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        context.Response.RegisterForDispose(scope);
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("localhost");
        context.Request.Path = path;
        context.Request.Headers.Cookie = string.Join("; ", Cookies.Select(c => $"{c.Key}={c.Value}"));
        return context;
    }

    public void Keep(HttpContext context)
    {
        foreach (var cookie in SetCookieHeaderValue.ParseList(context.Response.Headers.SetCookie.ToList()))
            if (cookie.Expires < DateTimeOffset.UtcNow || cookie.Value.Length == 0)
                Cookies.Remove(cookie.Name.ToString());
            else
                Cookies[cookie.Name.ToString()] = cookie.Value.ToString();
    }
}

public static class HttpContextServices
{
    public static T Get<T>(this HttpContext context) => context.RequestServices.GetRequiredService<T>();
}
