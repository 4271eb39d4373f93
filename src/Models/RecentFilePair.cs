/*
 * Stores a recently used left and right path pair for JSON persistence, with lowercase keys; Id
 * and the file names are derived and left out of JSON.
 */
using System.Text.Json.Serialization;

namespace MergeMate.Models;

public sealed class RecentFilePair
{
    [JsonPropertyName("leftPath")]  public string LeftPath  { get; set; } = string.Empty;
    [JsonPropertyName("rightPath")] public string RightPath { get; set; } = string.Empty;
    [JsonPropertyName("date")]      public DateTime Date     { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The paths are joined with '|', so the same pair in swapped order gets a different Id.
    /// </summary>
    [JsonIgnore] public string Id          => $"{LeftPath}|{RightPath}";
    [JsonIgnore] public string LeftFileName  => Path.GetFileName(LeftPath);
    [JsonIgnore] public string RightFileName => Path.GetFileName(RightPath);
}
