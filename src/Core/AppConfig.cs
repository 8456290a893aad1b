using System.Linq;
using System.Reflection;

namespace Weldefen.Core;

/// <summary>
/// Build-time constants. The backend origin and local data folder are baked in at build time
/// via csproj AssemblyMetadata.
/// </summary>
public static class AppConfig
{
    /// <summary>The backend origin, always ending in a slash.</summary>
    public static readonly Uri ApiBaseUrl;

    /// <summary>Name of the per-user data folder.</summary>
    public static readonly string DataFolderName;

    /// <summary>Single-instance key: distinct per data folder.</summary>
    public static string InstanceKey =>
        DataFolderName == "Weldefen" ? "weldefen-main" : $"weldefen-main-{DataFolderName.ToLowerInvariant()}";

    /// <summary>
    /// ApiBaseUrl always ends in a slash, so these relative paths are appended to it rather than
    /// replacing its last segment.
    /// </summary>
    public static Uri GraphQLUrl => new(ApiBaseUrl, "graphql");

    public static Uri AuthUrl(string path) => new(ApiBaseUrl, $"api/auth/{path}");

    public static Uri Api(string path) => new(ApiBaseUrl, path);

    /// <summary>
    /// Our own version as major.minor.build, from the assembly version; "0" if it has none.
    /// </summary>
    public static string AppVersion
    {
        get
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version is null ? "0" : $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }

    /// <summary>
    /// The data folder under the user's local application data, created on first use.
    /// </summary>
    public static string DataDirectory
    {
        get
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataFolderName);
            // Creating an existing folder does nothing, so this is safe to read repeatedly.
            Directory.CreateDirectory(root);
            return root;
        }
    }

    private static string? ReadMetadata(string key) =>
        Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;

    private static Uri ReadBaseUrl()
    {
        var raw = ReadMetadata("WeldefenApiBaseUrl");
        if (string.IsNullOrWhiteSpace(raw) || !Uri.TryCreate(raw.TrimEnd('/') + "/", UriKind.Absolute, out var uri))
        {
            throw new InvalidOperationException("WeldefenApiBaseUrl is missing - set it in Weldefen.csproj or pass -p:WeldefenApiBaseUrl=…");
        }

        return uri;
    }

    /// <summary>
    /// A missing or invalid base URL throws here, which fails the first use of any AppConfig
    /// member.
    /// </summary>
    static AppConfig()
    {
        ApiBaseUrl = ReadBaseUrl();
        var folder = ReadMetadata("WeldefenDataFolder");
        // An empty or missing folder setting falls back to "Weldefen", which also gives the plain
        // instance key.
        DataFolderName = folder is { Length: > 0 } ? folder : "Weldefen";
    }
}
