/*
 * Protects UTF-8 text with an ASP.NET Core data protector and Base64-encodes the result; Decrypt
 * reverses Encrypt.
 */
using Microsoft.AspNetCore.DataProtection;
using System;
using System.Text;

namespace ServiceLayer;

public class ProtectionProvider : IProtectionProvider
{
    #region Constructor
    private readonly IDataProtector _dataProtector;
    public ProtectionProvider(IDataProtectionProvider dataProtectionProvider)
    {
        // Payloads only unprotect with a protector made for this same purpose, which is the
        // class's full type name.
        _dataProtector = dataProtectionProvider.CreateProtector(typeof(ProtectionProvider).FullName);
    }
    #endregion

    public string Decrypt(string inputText)
    {
        byte[] unprotectedBytes = [];
        try
        {
            byte[] encrypted = Convert.FromBase64String(inputText);
            unprotectedBytes = _dataProtector.Unprotect(encrypted);
        }
        catch
        {
        }

        // Bad Base64 or a failed unprotect falls through with the empty array, which yields an
        // empty string.
        return Encoding.UTF8.GetString(unprotectedBytes);
    }

    public string Encrypt(string inputText)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(inputText);
        return Convert.ToBase64String(_dataProtector.Protect(bytes));
    }
}
