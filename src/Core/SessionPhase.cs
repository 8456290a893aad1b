namespace Weldefen.Core;

/// <summary>
/// Early restore separates "no usable credentials" from "the network is not ready yet": only
/// the former means Guest. Surfaced on <see cref="SessionStore.Phase"/>.
/// </summary>
public enum SessionPhase {
    /// <summary>Credentials loaded; the user row or a token refresh may yet prove them dead.</summary>
    Restoring,
    /// <summary>
    /// Only when no usable credentials exist; a network that isn't ready yet stays Restoring.
    /// </summary>
    Guest,
    Member,
}
