/*
 * Declares cookie access keyed by a token on an HttpContext, with Add and GetValue each paired
 * with a NoEncryption variant, plus Contains and Remove.
 */
using Microsoft.AspNetCore.Http;

namespace ServiceLayer
{
    public interface ISecureCookiesProvider
    {
        void Add(HttpContext context, string token, string value);
        void AddNoEncryption(HttpContext context, string token, string value);
        bool Contains(HttpContext context, string token);
        string GetValue(HttpContext context, string token);
        string GetValueNoEncryption(HttpContext context, string token);
        void Remove(HttpContext context, string token);
    }
}
