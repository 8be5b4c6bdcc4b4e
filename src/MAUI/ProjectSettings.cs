/*
 * Holds one project's settings: a path, three filter strings, matching flags that default to regex
 * on and case-insensitive, and a map from string keys to a boolean each.
 */
using System.Collections.Generic;

namespace CompactForIA.MAUI;


public class ProjectSettings
{
    public string ProjectPath { get; set; } = string.Empty;
    public string AcceptedExtensions { get; set; } = string.Empty;
    public string ExcludedDirs { get; set; } = string.Empty;
    public string HideWords { get; set; } = string.Empty;
    public bool UseRegex { get; set; } = true;
    public bool CaseSensitive { get; set; } = false;
    public Dictionary<string, bool> Files { get; set; } = new();
}
