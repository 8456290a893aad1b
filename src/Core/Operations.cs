using System.Reflection;

namespace Weldefen.Core;

/// <summary>
/// The GraphQL operations the app sends. Each *Data record names its operation through its static
/// OperationName, and the operation's document ships in the assembly as
/// Core/Api/Documents/{name}.graphql, so the query text sits beside no code and is read once.
/// </summary>
public static class Operations
{
    private static readonly Dictionary<string, string> Documents = [];

    /// <summary>The operation name a *Data record declares.</summary>
    public static string Name(Type type) =>
        (string)type.GetProperty(nameof(IOperationData.OperationName), BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!;

    /// <summary>The GraphQL text of the named operation; an operation with no document throws.</summary>
    public static string Document(string operationName)
    {
        lock (Documents)
        {
            if (Documents.TryGetValue(operationName, out var cached)) return cached;
            using var stream = typeof(Operations).Assembly.GetManifestResourceStream(operationName + ".graphql")
                ?? throw new KeyNotFoundException($"There is no GraphQL document for the operation {operationName}.");
            return Documents[operationName] = new StreamReader(stream).ReadToEnd();
        }
    }
}
