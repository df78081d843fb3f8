namespace ServiceLayer;

/// <summary>
/// A reversible cipher for stored secrets: Decrypt with the same key and salt gives back the text
/// that Encrypt took.
/// </summary>
public interface ISecurityService
{
    string Encrypt(string text, string key, string salt);
    string Decrypt(string text, string key, string salt);
}
