using System;
using System.IO;

namespace BackupUSB;

/// <summary>Ścieżki względem nośnika i skrót „~” dla folderu profilu użytkownika.</summary>
public static class PathUtil
{
    private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

    private static string Profile => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    /// <summary>
    /// The path of <paramref name="fullPath"/> below <paramref name="root"/> ("" for the root itself), or null
    /// when it is not on that drive. Case is ignored, as on Windows drives.
    /// </summary>
    public static string? RelativePath(string fullPath, string root)
    {
        // Trimmed of trailing separators, so a drive root "E:\" compares as "E:" and "/" as "".
        var full = Path.GetFullPath(fullPath).TrimEnd(Separators);
        var top = Path.GetFullPath(root).TrimEnd(Separators);
        if (string.Equals(full, top, StringComparison.OrdinalIgnoreCase)) return "";
        var prefix = top + Path.DirectorySeparatorChar;
        return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? full.Substring(prefix.Length) : null;
    }

    /// <summary>"~" or "~\rest" becomes the profile folder (and the rest below it).</summary>
    public static string ExpandTilde(string path)
    {
        if (path == "~") return Profile;
        if (path.StartsWith("~/") || path.StartsWith("~\\")) return Path.Combine(Profile, path.Substring(2));
        return path;
    }

    /// <summary>The reverse of ExpandTilde for paths in the profile folder.</summary>
    public static string AbbreviateTilde(string path)
    {
        var rel = RelativePath(path, Profile);
        return rel is null ? path : rel.Length == 0 ? "~" : "~" + Path.DirectorySeparatorChar + rel;
    }
}
