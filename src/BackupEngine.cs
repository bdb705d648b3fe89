using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BackupUSB;

/// <summary>Liczniki i problemy jednego przebiegu kopii.</summary>
public sealed class BackupResult
{
    public int Copied { get; set; }
    public int Unchanged { get; set; }
    public int Deleted { get; set; }
    public List<BackupIssue> Issues { get; } = new();

    /// <summary>"12 files, 3 unchanged, 1 deleted" in the current language.</summary>
    public string Summary => string.Join(", ", Loc.T("summary.files", Copied), Loc.T("summary.unchanged", Unchanged), Loc.T("summary.deleted", Deleted));
}

/// <summary>
/// Kopia jednokierunkowa nośnik → komputer. Kopiuje pliki nowe i zmienione (rozmiar lub czas modyfikacji),
/// w trybie synchronizacji z pełnym lustrem usuwa z kopii pliki skasowane na nośniku. Błąd jednego pliku
/// nie przerywa kopii, tylko trafia do listy problemów.
/// </summary>
public static class BackupEngine
{
    // Win32 error codes carried in an IOException's HResult.
    private const int ErrorWriteProtect = 19, ErrorSharingViolation = 32, ErrorLockViolation = 33, ErrorHandleDiskFull = 39, ErrorDiskFull = 112;

    /// <summary>Where the copy of <paramref name="volume"/> goes: destination/drive name[/yyyy-MM-dd].</summary>
    public static string TargetFolder(VolumeInfo volume, DriveConfig config, DateTime today)
    {
        // The drive's name becomes a folder name, so characters a file name can't hold become "_".
        var name = string.Join("_", volume.Name.Split(Path.GetInvalidFileNameChars()));
        var target = Path.Combine(PathUtil.ExpandTilde(config.DestinationPath), name);
        return config.Mode == BackupMode.Dated ? Path.Combine(target, today.ToString("yyyy-MM-dd")) : target;
    }

    public static BackupResult Run(VolumeInfo volume, DriveConfig config)
    {
        var result = new BackupResult();
        var target = TargetFolder(volume, config, DateTime.Today);
        var mirror = config.Mode == BackupMode.Sync && config.DeleteRemovedFiles;
        var ownConfig = Path.Combine(volume.Path, DriveConfig.FileName);
        foreach (var source in config.Sources)
        {
            var src = Path.Combine(volume.Path, source.RelativePath);
            var dst = Path.Combine(target, source.RelativePath);
            if (File.Exists(src)) CopyFile(src, dst, result);
            else if (Directory.Exists(src)) CopyFolder(src, dst, mirror, ownConfig, result);
            else result.Issues.Add(new BackupIssue
            {
                Path = src,
                Reason = Loc.T("eng.srcMissing.reason"),
                Suggestion = Loc.T("eng.srcMissing.suggestion"),
            });
        }
        return result;
    }

    private static void CopyFolder(string src, string dst, bool mirror, string ownConfig, BackupResult result)
    {
        string[] files, folders;
        try
        {
            files = Directory.GetFiles(src);
            folders = Directory.GetDirectories(src);
        }
        catch (Exception ex)
        {
            result.Issues.Add(Classify(src, ex));
            return;
        }
        foreach (var file in files.Where(f => !string.Equals(f, ownConfig, StringComparison.OrdinalIgnoreCase)))
            CopyFile(file, Path.Combine(dst, Path.GetFileName(file)), result);
        foreach (var folder in folders)
            CopyFolder(folder, Path.Combine(dst, Path.GetFileName(folder)), mirror, ownConfig, result);
        if (mirror && Directory.Exists(dst)) DeleteRemoved(src, dst, result);
    }

    private static void CopyFile(string src, string dst, BackupResult result)
    {
        try
        {
            var from = new FileInfo(src);
            var to = new FileInfo(dst);
            // Times within 2 s count as equal: FAT keeps 2 s steps, and some file systems drop the finest digits.
            if (to.Exists && to.Length == from.Length && Math.Abs((to.LastWriteTimeUtc - from.LastWriteTimeUtc).TotalSeconds) < 2)
            {
                result.Unchanged++;
                return;
            }
            Directory.CreateDirectory(to.DirectoryName!);
            File.Copy(src, dst, overwrite: true);
            File.SetLastWriteTimeUtc(dst, from.LastWriteTimeUtc);
            result.Copied++;
        }
        catch (Exception ex)
        {
            result.Issues.Add(Classify(src, ex));
        }
    }

    /// <summary>Removes from <paramref name="dst"/> the files and folders that <paramref name="src"/> no longer has.</summary>
    private static void DeleteRemoved(string src, string dst, BackupResult result)
    {
        foreach (var entry in Directory.GetFileSystemEntries(dst))
        {
            var onDrive = Path.Combine(src, Path.GetFileName(entry));
            try
            {
                if (File.Exists(entry) && !File.Exists(onDrive))
                {
                    File.Delete(entry);
                    result.Deleted++;
                }
                else if (Directory.Exists(entry) && !Directory.Exists(onDrive))
                {
                    var count = Directory.GetFiles(entry, "*", SearchOption.AllDirectories).Length;
                    Directory.Delete(entry, recursive: true);
                    result.Deleted += count;
                }
            }
            catch (Exception ex)
            {
                var issue = Classify(entry, ex);
                issue.Reason = Loc.T("eng.mirrorDeleteFailed");
                result.Issues.Add(issue);
            }
        }
    }

    /// <summary>An issue for <paramref name="path"/> with the reason and suggestion that fit the exception.</summary>
    internal static BackupIssue Classify(string path, Exception ex)
    {
        var key = ex switch
        {
            UnauthorizedAccessException => "eng.noPerm",
            PathTooLongException => "eng.pathTooLong",
            FileNotFoundException or DirectoryNotFoundException => "eng.gone",
            IOException io => (io.HResult & 0xFFFF) switch
            {
                ErrorDiskFull or ErrorHandleDiskFull => "eng.diskFull",
                ErrorSharingViolation or ErrorLockViolation => "eng.inUse",
                ErrorWriteProtect => "eng.readOnly",
                _ => "eng.io",
            },
            _ => null,
        };
        return new BackupIssue
        {
            Path = path,
            Reason = key is null ? Loc.T("eng.copyFailed") : Loc.T(key + ".reason"),
            SystemMessage = ex.Message,
            Suggestion = key is null ? "" : Loc.T(key + ".suggestion"),
        };
    }
}
