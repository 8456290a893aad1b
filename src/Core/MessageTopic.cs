namespace Weldefen.Core;

/// <summary>
/// What a new message to a company is about, which decides where it goes.
/// </summary>
public enum MessageTopic {
    /// <summary>
    /// Values follow declaration order, starting with Register at 0.
    /// </summary>
    Register, Dates, Company, Other,
}
