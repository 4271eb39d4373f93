using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MergeMate.Services;

public enum GitIntegrationStatus { NotInstalled, Outdated, Installed }

/// <summary>
/// Manages the <c>mergemate-git.bat</c> helper script and <c>git config</c> entries
/// that wire MergeMate as the global git mergetool / difftool.
/// </summary>
public static class GitSetupService
{
    /// <summary>Directory where the launcher script lives.</summary>
    private static readonly string HelperDir =
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".local", "bin");

    public static string HelperPath => Path.Combine(HelperDir, "mergemate-git.bat");

    /// <summary>Content for mergemate-git.bat — a thin wrapper that launches MergeMate CLI.</summary>
    private static string HelperContent
    {
        get
        {
            // The running executable's path is written into the script, so setup must be run again
            // for the script to follow a moved install. Without a module path, the bare name
            // relies on cmd's PATH search.
            var exe = Process.GetCurrentProcess().MainModule?.FileName ?? "MergeMate.exe";
            // Fewer than two arguments prints usage and exits 1. A fourth argument selects merge
            // mode. Both modes wait for the app to close. Merge mode then exits 1 if MERGED still
            // contains "<<<<<<< " and 0 otherwise. With trustExitCode, git reads that as
            // unresolved or resolved.
            return $"""
@echo off
rem mergemate-git.bat — MergeMate CLI launcher

if "%~2"=="" (
    echo Usage: mergemate-git LOCAL REMOTE [BASE MERGED] 1>&2
    exit /b 1
)

if "%~4"=="" (
    start /wait "" "{exe}" diff --local "%~f1" --remote "%~f2"
) else (
    start /wait "" "{exe}" merge --local "%~f1" --remote "%~f2" --base "%~f3" --merged "%~f4"
    findstr /c:"<<<<<<< " "%~f4" >nul 2>&1
    if not errorlevel 1 exit /b 1
    exit /b 0
)
""";
        }
    }

    /// <summary>Check whether the helper script exists and is up-to-date.</summary>
    public static GitIntegrationStatus CheckStatus()
    {
        if (!File.Exists(HelperPath)) return GitIntegrationStatus.NotInstalled;

        var content = File.ReadAllText(HelperPath);
        // The whole file, including the executable path, is compared with what setup writes now,
        // so a helper from an older setup or a moved install shows as outdated.
        if (content != HelperContent)
            return GitIntegrationStatus.Outdated;

        return GitIntegrationStatus.Installed;
    }

    /// <summary>Install (or update) mergemate-git.bat and configure git globals.</summary>
    public static async Task SetupAsync()
    {
        Directory.CreateDirectory(HelperDir);
        await File.WriteAllTextAsync(HelperPath, HelperContent);

        // The path goes into a command that git runs through its shell, where backslashes act as
        // escapes. The doubled slash in "//c" stops Git for Windows' shell from converting "/c"
        // into a path.
        var forwardSlashPath = HelperPath.Replace('\\', '/');

        // Global git config entries — these survive app restarts.
        var commands = new[]
        {
            // Use mergemate as default diff / merge tool.
            new[] { "config", "--global", "diff.tool", "mergemate" },
            // Tell git how to launch MergeMate for diffs.
            new[] { "config", "--global", "difftool.mergemate.cmd",
                $"cmd //c \"{forwardSlashPath}\" \"$LOCAL\" \"$REMOTE\"" },
            // Don't prompt before launching the difftool.
            new[] { "config", "--global", "difftool.prompt", "false" },
            // Same for the merge tool.
            new[] { "config", "--global", "merge.tool", "mergemate" },
            new[] { "config", "--global", "mergetool.mergemate.cmd",
                $"cmd //c \"{forwardSlashPath}\" \"$LOCAL\" \"$REMOTE\" \"$BASE\" \"$MERGED\"" },
            // Trust the exit code so git knows whether the mergetool succeeded.
            new[] { "config", "--global", "mergetool.mergemate.trustExitCode", "true" },
            // Never save a .orig backup — MergeMate writes the file directly.
            new[] { "config", "--global", "mergetool.keepBackup", "false" },
        };

        // Entries are written in order and setup stops at the first failure. Earlier entries and
        // the already-written script stay in place.
        foreach (var args in commands)
        {
            var result = await ShellRunner.RunAsync("git", args);
            if (result.ExitCode != 0)
            {
                // Git's stderr is preferred; when it is empty, the exit code is reported instead.
                throw new System.InvalidOperationException(
                    result.Error.Length > 0 ? result.Error : $"git exit {result.ExitCode}");
            }
        }
    }

    /// <summary>Remove the helper script and unset git config entries.</summary>
    public static async Task RemoveAsync()
    {
        if (File.Exists(HelperPath)) File.Delete(HelperPath);

        // Unset diffing / merging config only if it points to MergeMate.
        var diffTool = await ShellRunner.RunAsync("git", ["config", "--global", "--get", "diff.tool"]);
        if (diffTool.Output.Trim() == "mergemate")
        {
            await ShellRunner.RunAsync("git", ["config", "--global", "--unset", "diff.tool"]);
        }

        var mergeTool = await ShellRunner.RunAsync("git", ["config", "--global", "--get", "merge.tool"]);
        if (mergeTool.Output.Trim() == "mergemate")
        {
            await ShellRunner.RunAsync("git", ["config", "--global", "--unset", "merge.tool"]);
        }

        // Remove the MergeMate-specific tool keys.
        var keys = new[]
        {
            new[] { "config", "--global", "--unset", "difftool.mergemate.cmd" },
            new[] { "config", "--global", "--unset", "mergetool.mergemate.cmd" },
            new[] { "config", "--global", "--unset", "mergetool.mergemate.trustExitCode" },
        };
        foreach (var args in keys)
        {
            // Git exits nonzero when unsetting a key that isn't set. Results are ignored so
            // removal carries on.
            await ShellRunner.RunAsync("git", args); // ignore failures
        }

        var diffPrompt = await ShellRunner.RunAsync("git", ["config", "--global", "--get", "difftool.prompt"]);
        // The prompt setting is unset only if it still holds the value setup wrote.
        if (diffPrompt.Output.Trim() == "false")
        {
            await ShellRunner.RunAsync("git", ["config", "--global", "--unset", "difftool.prompt"]);
        }
    }

    /// <summary>Human-readable preview of what setup would write to git config.</summary>
    public static string ConfigPreview => $"""
git config --global diff.tool mergemate
git config --global difftool.mergemate.cmd "cmd //c \"{HelperPath.Replace('\\', '/')}\" \"$LOCAL\" \"$REMOTE\""
git config --global difftool.prompt false
git config --global merge.tool mergemate
git config --global mergetool.mergemate.cmd "cmd //c \"{HelperPath.Replace('\\', '/')}\" \"$LOCAL\" \"$REMOTE\" \"$BASE\" \"$MERGED\""
git config --global mergetool.mergemate.trustExitCode true
git config --global mergetool.keepBackup false
""";
}
