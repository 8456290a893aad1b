namespace Weldefen.Core;

/// <summary>
/// What a machine remembers about the account it was last signed into.
/// </summary>
public interface ICredentialStore {
    /// <summary>
    /// One remembered account per machine; Save replaces it and Clear forgets it.
    /// </summary>
    Credentials? Load();
    void Save(Credentials credentials);
    void Clear();
}
