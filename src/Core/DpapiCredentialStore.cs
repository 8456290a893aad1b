/*
 * Persists Credentials as JSON encrypted with Windows DPAPI for the current user, plus a fixed
 * entropy value, in session.bin in the data folder unless another path is given. Load returns null
 * when there is no file.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Weldefen.Core;

/// <summary>
/// The session file, encrypted to the current Windows user with DPAPI, kept in the data folder.
/// </summary>
public sealed class DpapiCredentialStore(string? path = null) : ICredentialStore
{
    /// <summary>
    /// Protect and Unprotect must use identical entropy bytes; changing them makes existing session
    /// files unreadable.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("au.com.weldefen.investor.windows/session");
    private readonly string _path = path ?? Path.Combine(AppConfig.DataDirectory, "session.bin");

    public Credentials? Load()
    {
        if (!File.Exists(_path))
        {
            return null;
        }

        try
        {
            var decoded = ProtectedData.Unprotect(File.ReadAllBytes(_path), Entropy, DataProtectionScope.CurrentUser);
            return JsonSerializer.Deserialize<Credentials>(decoded);
        }
        catch (CryptographicException)
        {
            // A file that can't be decrypted, such as one written by another Windows user, is
            // deleted, so later loads return null until the next Save.
            File.Delete(_path);
            return null;
        }
    }

    public void Save(Credentials credentials)
    {
        var encoded = ProtectedData.Protect(
            JsonSerializer.SerializeToUtf8Bytes(credentials),
            Entropy,
            DataProtectionScope.CurrentUser);

        // Write-then-move so a crash mid-write can't leave a torn file.
        var temp = _path + ".tmp";
        File.WriteAllBytes(temp, encoded);
        // overwrite: true replaces any earlier session file in one move.
        File.Move(temp, _path, overwrite: true);
    }

    public void Clear()
    {
        if (File.Exists(_path))
        {
            File.Delete(_path);
        }
    }
}
