using System.Runtime.CompilerServices;

namespace Weldefen.Tests;

/// <summary>
/// Points the app's data folder (LocalApplicationData, which is XDG_DATA_HOME on Linux) at a
/// temporary folder before any test runs, so no test touches a user's files.
/// </summary>
internal static class TestData
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "weldefen-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Redirect()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    /// <summary>Waits for the operation's answer to reach the GraphQL cache, which is written without being awaited.</summary>
    public static bool Cached(string operation) => SpinWait.SpinUntil(() =>
        Directory.GetFiles(Path.Combine(Core.AppConfig.DataDirectory, "cache"), operation + "-*").Any(f => new FileInfo(f).Length > 0), 5000);
}
