namespace Weldefen.Core;

/// <summary>
/// Which country's spelling the app speaks.
/// </summary>
public enum SpellingProfile { Us, Commonwealth, Ca }
