namespace MergeMate.Models;

/// <summary>The page set the window shows: comparing two files, or resolving a conflicted one.</summary>
public enum AppMode { Diff, Merge }

/// <summary>How the app was started: by the user, or by git as its diff or merge tool.</summary>
public enum LaunchMode { Normal, GitDiff, GitMerge }
