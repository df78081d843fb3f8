using System.Security.Cryptography;

namespace Common;

public static class GenerateRandom
{
    /// <summary>
    /// A random code of the given length. Each letter of charset adds a set of characters: "a"
    /// lower-case letters, "A" upper-case letters, "n" or "N" digits, "s" symbols.
    /// </summary>
    public static string GenerateOtp(string charset, int length)
    {
        var characters = "";
        if (charset.Contains('a')) characters += "abcdefghijklmnopqrstuvwxyz";
        if (charset.Contains('A')) characters += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        if (charset.Contains('n') || charset.Contains('N')) characters += "0123456789";
        if (charset.Contains('s')) characters += "!@#$%&*";
        return new string(RandomNumberGenerator.GetItems<char>(characters, length));
    }
}
