/*
 * Records how the app was launched and, for a git-tool launch, the file paths passed on the
 * command line. ParseLaunchArguments reads args[1] as the subcommand and the remaining entries as
 * "--key value" pairs. Mode and the matching path properties change only when every key that
 * subcommand requires is present; otherwise the state is left untouched. The properties have
 * private setters, so that method is the only way they change.
 */
using System;
using System.Collections.Generic;

namespace MergeMate.Models;

public sealed class AppState
{
    public LaunchMode Mode { get; private set; }

    /// <summary>
    /// True for every mode except Normal.
    /// </summary>
    public bool IsGitToolMode => Mode != LaunchMode.Normal;

    public string? DiffLocalPath  { get; private set; }
    public string? DiffRemotePath { get; private set; }
    public string? DiffWaitFile   { get; private set; }

    public string? MergeLocalPath  { get; private set; }
    public string? MergeBasePath   { get; private set; }
    public string? MergeRemotePath { get; private set; }
    public string? MergeMergedPath { get; private set; }

    /// <summary>
    /// Parses a git-tool launch argument vector into AppState.
    /// Format: [exe] diff|merge --key value --key value ...
    /// </summary>
    public void ParseLaunchArguments(string[] args)
    {
        // args[0] is taken as the executable, so fewer than two entries means there is no
        // subcommand.
        if (args.Length < 2)
            return;

        string subcommand = args[1].ToLowerInvariant();
        var kvs = BuildArgMap(args, start: 2);

        if (subcommand == "diff")
        {
            // If either required key is missing, the method returns before Mode or any path is
            // assigned.
            if (!kvs.TryGetValue("--local", out string? local) ||
                !kvs.TryGetValue("--remote", out string? remote))
                return;

            Mode           = LaunchMode.GitDiff;
            DiffLocalPath  = local;
            DiffRemotePath = remote;
            // --wait is optional, so DiffWaitFile is null when it is absent.
            kvs.TryGetValue("--wait", out string? wait);
            DiffWaitFile   = wait;
        }
        else if (subcommand == "merge")
        {
            if (!kvs.TryGetValue("--local",  out string? local)  ||
                !kvs.TryGetValue("--base",   out string? baseP)  ||
                !kvs.TryGetValue("--remote", out string? remote) ||
                !kvs.TryGetValue("--merged", out string? merged))
                return;

            Mode           = LaunchMode.GitMerge;
            MergeLocalPath  = local;
            MergeBasePath   = baseP;
            MergeRemotePath = remote;
            MergeMergedPath = merged;
        }
    }

    private static Dictionary<string, string> BuildArgMap(string[] args, int start)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Entries are taken two at a time as key then value. A trailing key with no value is
        // dropped, keys match case-insensitively, and a repeated key keeps its last value. For
        // example, ["x","merge","--local","a","--base"] gives only {--local: a}.
        for (int i = start; i < args.Length - 1; i += 2)
            dict[args[i]] = args[i + 1];
        return dict;
    }
}
