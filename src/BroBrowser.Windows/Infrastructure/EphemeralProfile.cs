/*
 * Creates a uniquely named, throwaway profile folder under the user's local application data and
 * deletes it again on Dispose. Each live profile keeps an exclusive handle on its own lock file
 * for its whole lifetime. Create first sweeps the sibling folders and deletes any whose lock file
 * is missing or can be opened exclusively. In this way folders left behind by exited processes are
 * reclaimed, while folders that a running instance still holds are skipped.
 */
using System;
using System.IO;

namespace BroBrowser.Windows.Infrastructure;

public sealed class EphemeralProfile : IDisposable
{
    private static readonly string Root = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BroBrowser",
        "TemporaryProfiles");

    private const string LockFileName = "profile.lock";

    private readonly FileStream _lock;

    private EphemeralProfile(string directory, FileStream lockFile)
    {
        Directory = directory;
        _lock = lockFile;
    }

    public string Directory { get; }

    public static EphemeralProfile Create()
    {
        System.IO.Directory.CreateDirectory(Root);
        // The sweep runs before this instance's folder exists, so it never targets the profile
        // being created.
        CleanupAbandonedProfiles();
        var directory = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(directory);
        // Held open until Dispose, so that another instance's sweep leaves this profile alone.
        var lockFile = new FileStream(
            Path.Combine(directory, LockFileName), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        return new EphemeralProfile(directory, lockFile);
    }

    public void Dispose()
    {
        // The handle is released first because a lock file still open with FileShare.None cannot
        // be deleted, which would make the recursive delete fail.
        _lock.Dispose();
        TryDelete(Directory);
    }

    private static void CleanupAbandonedProfiles()
    {
        foreach (var directory in System.IO.Directory.EnumerateDirectories(Root))
        {
            try
            {
                // Opening with FileShare.None succeeds only when no other handle holds the lock.
                // The empty using block closes the handle right away so the folder can be deleted.
                using (new FileStream(
                    Path.Combine(directory, LockFileName), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (FileNotFoundException)
            {
                // No lock file: nothing owns this folder.
            }
            catch (IOException)
            {
                // Locked by a running instance, or already gone.
                continue;
            }
            catch (UnauthorizedAccessException)
            {
                continue;
            }

            // This line is reached only when the lock file could be opened or did not exist.
            TryDelete(directory);
        }
    }

    /// <summary>
    /// Deletion is best-effort, so a folder that fails to delete is left for the sweep in a later
    /// Create.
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
