using System.Runtime.CompilerServices;

namespace MergeMate.Tests;

/// <summary>
/// Points HOME at a new temporary folder before any test runs, so UserSettings, RecentFilesService,
/// GitSetupService and git's global config never touch the real home.
/// </summary>
internal static class TestHome
{
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Directory.CreateTempSubdirectory("mergemate-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        foreach (var key in new[] { "XDG_DATA_HOME", "XDG_CONFIG_HOME", "GIT_CONFIG_GLOBAL" })
            Environment.SetEnvironmentVariable(key, null);
        // Environment.GetFolderPath gives "" for a folder that doesn't exist.
        Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
    }
}
