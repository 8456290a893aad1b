namespace Weldefen.Core;

/// <summary>
/// The lane a display line travels through the register renderer.
/// </summary>
public enum MessageTopic {
    /// <summary>
    /// Values follow declaration order, starting with Register at 0.
    /// </summary>
    Register, Dates, Company, Other,
}
