/*
 * Random codes and numeric OTPs drawn from RandomNumberGenerator, and BCrypt hashing and
 * verification for passwords.
 */
using System.Security.Cryptography;

namespace Utilities;

public static class CodeGeneratorUtility
{
    /// <summary>
    /// The pools leave out I, O, l, o, 0 and 1.
    /// </summary>
    private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz";
    private const string Digits = "23456789";

    /// <summary>
    /// The prefix followed by length random letters and digits, at least minDigits of them digits;
    /// upper gives the whole code, prefix included, in upper case.
    /// </summary>
    public static string GetCode(string? prefix, int length = 10, bool upper = false, int minDigits = 2)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
        {
            // The first minDigits slots take digits only and the rest take letters or digits. The
            // shuffle then scatters the forced digits, so length 10 with minDigits 2 has at least
            // two digits at random positions.
            var pool = i < minDigits ? Digits : Letters + Digits;
            chars[i] = pool[RandomNumberGenerator.GetInt32(pool.Length)];
        }
        RandomNumberGenerator.Shuffle(chars.AsSpan());
        var code = (prefix ?? string.Empty) + new string(chars);
        return upper ? code.ToUpperInvariant() : code;
    }
}

public static class OtpUtility
{
    /// <summary>
    /// Each position is a digit 0-9, leading zeros included, so length 6 might give "048213".
    /// </summary>
    public static string GetOTPCode(int length) =>
        string.Concat(Enumerable.Range(0, length).Select(_ => RandomNumberGenerator.GetInt32(10)));
}

public static class PasswordUtility
{
    public static string BCryptHashPassword(string password) => BCrypt.Net.BCrypt.HashPassword(password);

    public static bool BCryptVerifyPassword(string password, string? hash)
    {
        // A null or empty hash, or one BCrypt cannot parse, gives false instead of throwing.
        if (string.IsNullOrEmpty(hash)) return false;
        try
        {
            return BCrypt.Net.BCrypt.Verify(password, hash);
        }
        catch (BCrypt.Net.SaltParseException)
        {
            return false;
        }
    }

    /// <summary>
    /// "!" plus 15 characters with at least 3 digits, 16 characters in all.
    /// </summary>
    public static string GetSecurePasswordCode() => CodeGeneratorUtility.GetCode("!", 15, false, 3);
}
