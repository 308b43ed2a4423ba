/*
 * Points LocalApplicationData at a fresh temporary folder. It then checks that creating a profile
 * sweeps away a planted leftover, that a second live instance leaves the first one's folder in
 * place, and that Dispose deletes that folder.
 */
using System;
using System.IO;
using BroBrowser.Windows.Infrastructure;
using Xunit;

namespace BroBrowser.Tests;

public class EphemeralProfileTests
{
    [Fact]
    public void CreateSweepsLeftoversAndDisposeRemovesTheProfile()
    {
        // LocalApplicationData follows XDG_DATA_HOME here; set before EphemeralProfile is first touched.
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        var leftover = Directory.CreateDirectory(
            Path.Combine(dataHome, "BroBrowser", "TemporaryProfiles", "leftover")).FullName;

        var profile = EphemeralProfile.Create();

        Assert.False(Directory.Exists(leftover));
        using (EphemeralProfile.Create()) // a second instance starts while this one runs
        {
            Assert.True(Directory.Exists(profile.Directory));
        }
        // The leftover and the profile both sit directly under the same TemporaryProfiles folder.
        Assert.Equal(Path.GetDirectoryName(leftover), Path.GetDirectoryName(profile.Directory));
        profile.Dispose();
        Assert.False(Directory.Exists(profile.Directory));
    }
}
