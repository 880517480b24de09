using System.Text;

namespace Snap.Core.Utilities;

/// <summary>
///     A class that adds a little protection of strings that are stored and retrieved in settings.
/// </summary>
public static class StringEncrypter
{
    /// <summary>
    ///     Encrypts the given string.
    /// </summary>
    /// <param name="unencryptedString">The string to encrypt.</param>
    /// <returns>An encrypted version of the given string.</returns>
    public static byte[] Encrypt(string? unencryptedString)
    {
        // A null string maps to null, so Decrypt returns null for it again.
        return unencryptedString == null ? null! : Utils.Scramble(Encoding.UTF8.GetBytes(unencryptedString));
    }

    /// <summary>
    ///     Decrypts the encrypted string.
    /// </summary>
    /// <param name="encryptedBytes">The string to decrypt.</param>
    /// <returns>A decrypted version of the given encrypted string.</returns>
    public static string? Decrypt(byte[]? encryptedBytes)
    {
        if (encryptedBytes == null)
        {
            return null;
        }

        // Expects bytes produced by Encrypt, so the unscrambled bytes are the UTF-8 encoding of
        // the original string.
        var decryptedBytes = Utils.UnScramble(encryptedBytes);
        return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
    }
}
