/*
 * Declares paired Encrypt and Decrypt string methods beside an ASP.NET Core DataProtection import.
 */
using Microsoft.AspNetCore.DataProtection;

namespace ServiceLayer
{
    public interface IProtectionProvider
    {
        string Decrypt(string inputText);
        string Encrypt(string inputText);
    }
}
