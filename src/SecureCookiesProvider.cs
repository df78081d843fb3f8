using Common;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer;

/// <summary>
/// Keeps values in the browser's cookies, encrypted through IProtectionProvider or, for the
/// NoEncryption forms, plain.
/// </summary>
public class SecureCookiesProvider : ISecureCookiesProvider
{
    private readonly IProtectionProvider _protectionProvider;

    public SecureCookiesProvider(IProtectionProvider protectionProvider)
    {
        _protectionProvider = protectionProvider;
        HelperStatic.CheckArgumentIsNull(_protectionProvider, nameof(protectionProvider));
    }

    public void Add(HttpContext context, string token, string value)
    {
        AddNoEncryption(context, token, _protectionProvider.Encrypt(value ?? ""));
    }

    public void AddNoEncryption(HttpContext context, string token, string value)
    {
        context.Response.Cookies.Append(token, value ?? "", new CookieOptions
        {
            HttpOnly = true, IsEssential = true, Expires = DateTimeOffset.UtcNow.AddDays(30)
        });
    }

    public bool Contains(HttpContext context, string token)
    {
        return context.Request.Cookies.ContainsKey(token);
    }

    public string GetValue(HttpContext context, string token)
    {
        return Contains(context, token) ? _protectionProvider.Decrypt(context.Request.Cookies[token]) : null;
    }

    public string GetValueNoEncryption(HttpContext context, string token)
    {
        return context.Request.Cookies[token];
    }

    public void Remove(HttpContext context, string token)
    {
        context.Response.Cookies.Delete(token);
    }
}
