using uniffi.investor_core;

namespace Weldefen.Core;

/// <summary>The session tokens from sign-in. ExpiresAt is absolute UTC.</summary>
public sealed record Credentials(string AccessToken, string RefreshToken, string TokenType, DateTimeOffset ExpiresAt)
{
    /// <summary>
    /// Both times are passed as Unix milliseconds; now defaults to the current UTC time.
    /// </summary>
    public bool NeedsRefresh(DateTimeOffset? now = null)
    {
        // The refresh threshold is decided by the shared investor-core library.
        return InvestorCoreMethods.NeedsRefresh(ExpiresAt.ToUnixTimeMilliseconds(), (now ?? DateTimeOffset.UtcNow).ToUnixTimeMilliseconds());
    }
}
