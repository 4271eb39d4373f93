using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MergeMate.Services;

public static class ShellRunner
{
    // Env vars git sets for external diff/merge tools. Stripping them lets a
    // child git process fall back to the user's real repository state instead
    // of interpreting MergeMate as an active git invocation.
    private static readonly HashSet<string> GitEnvKeysToStrip = new(StringComparer.OrdinalIgnoreCase)
    {
        "GIT_DIR",
        "GIT_WORK_TREE",
        "GIT_INDEX_FILE",
        "GIT_OBJECT_DIRECTORY",
        "GIT_COMMON_DIR",
        "GIT_NAMESPACE",
        "GIT_PREFIX",
        "GIT_EXEC_PATH",
        "GIT_EXTERNAL_DIFF",
        "GIT_DIFF_OPTS",
        "GIT_INTERNAL_GETTEXT_SH_SCHEME",
        "GIT_TERMINAL_PROMPT",
    };

    public sealed record Result(string Output, string Error, int ExitCode);

    public static async Task<Result> RunAsync(
        string executable,
        IEnumerable<string> args,
        string? workingDirectory = null,
        bool stripGitEnv = true)
    {
        // Runs on the thread pool because the reads and WaitForExit below block.
        return await Task.Run(() =>
        {
            // ArgumentList passes each argument separately, so no manual quoting is needed;
            // without an explicit directory the process starts in the user profile folder.
            var psi = new ProcessStartInfo(executable)
            {
                RedirectStandardOutput = true,
                RedirectStandardError  = true,
                UseShellExecute        = false,
                CreateNoWindow         = true,
                WorkingDirectory       = workingDirectory
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            };

            foreach (string arg in args)
                psi.ArgumentList.Add(arg);

            // psi.Environment starts as a copy of this process's environment, so removing keys
            // affects only the child.
            if (stripGitEnv)
            {
                foreach (string key in GitEnvKeysToStrip)
                    psi.Environment.Remove(key);
            }

            try
            {
                using var proc = Process.Start(psi) ?? throw new InvalidOperationException("Process.Start returned null.");
                // stderr is read alongside stdout, so a child that fills the stderr pipe first
                // isn't left blocked while stdout is read.
                var stderrRead = proc.StandardError.ReadToEndAsync();
                string stdout = proc.StandardOutput.ReadToEnd();
                string stderr = stderrRead.Result;
                proc.WaitForExit();
                return new Result(stdout, stderr, proc.ExitCode);
            }
            catch (Exception ex)
            {
                // A start failure is reported as exit code -1 with the message in Error instead of
                // throwing.
                return new Result(string.Empty, ex.Message, -1);
            }
        });
    }
}
