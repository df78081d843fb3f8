using System.Security.Cryptography;
using System.Text;

namespace ServiceLayer;

/// <summary>
/// AES with a key derived from key and salt; the output is the random IV and the cipher text, in
/// Base64.
/// </summary>
public class SecurityService : ISecurityService
{
    public string Encrypt(string text, string key, string salt)
    {
        using var aes = Create(key, salt);
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    public string Decrypt(string text, string key, string salt)
    {
        using var aes = Create(key, salt);
        var data = Convert.FromBase64String(text);
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }

    private static Aes Create(string key, string salt)
    {
        var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32);
        return aes;
    }
}
