namespace Weldefen.Core;

/// <summary>
/// The voice session's lifecycle, reified: one value the UI reads rather than several
/// properties it has to reconcile. <c>Idle</c> is the only state from which a session may start.
/// </summary>
public enum VoiceStatus {
    /// <summary>
    /// Idle is the default value (0) and the only state a session starts from.
    /// </summary>
    Idle,
    /// <summary>Mic check, connect and microphone startup.</summary>
    Connecting,
    Listening,
    Thinking,
    Speaking,
    /// <summary>Clean server/user ending.</summary>
    Ended,
    /// <summary>
    /// An unclean ending, as distinct from Ended.
    /// </summary>
    Failed,
}

/// <summary>
/// The step a connecting voice session is on.
/// </summary>
public enum VoiceConnectingStep {
    Microphone,
    Server,
    Voice,
    Retrying,
}
