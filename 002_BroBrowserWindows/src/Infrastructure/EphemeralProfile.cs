using System;
using System.IO;

namespace BroBrowser.Windows.Infrastructure;

public sealed class EphemeralProfile : IDisposable
{
    private static readonly string Root = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BroBrowser",
        "TemporaryProfiles");

    private EphemeralProfile(string directory)
    {
        Directory = directory;
    }

    public string Directory { get; }

    public static EphemeralProfile Create()
    {
        System.IO.Directory.CreateDirectory(Root);
        CleanupAbandonedProfiles();
        // Abandoned folders are swept before the new folder exists, so the sweep never deletes
        // this session's profile. The "N" format gives 32 hex digits with no hyphens.
        var directory = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(directory);
        return new EphemeralProfile(directory);
    }

    /// <summary>
    /// Never throws. A folder that cannot be deleted now stays behind and is removed by a later
    /// Create.
    /// </summary>
    public void Dispose()
    {
        TryDelete(Directory);
    }

    private static void CleanupAbandonedProfiles()
    {
        foreach (var directory in System.IO.Directory.EnumerateDirectories(Root))
        {
            TryDelete(directory);
        }
    }

    /// <summary>
    /// Locked or access-denied folders are skipped silently, and a missing folder is a no-op.
    /// </summary>
    private static void TryDelete(string directory)
    {
        try
        {
            if (System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.Delete(directory, recursive: true);
            }
        }
        catch (IOException)
        {
            // A previous browser process may still own part of its own profile.
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
