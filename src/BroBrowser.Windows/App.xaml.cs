/*
 * Creates one EphemeralProfile at startup, passes it to the main window it shows, and disposes
 * that profile when the application exits.
 */
using System.Windows;
using BroBrowser.Windows.Infrastructure;

namespace BroBrowser.Windows;

public partial class App : Application
{
    private EphemeralProfile? _profile;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        _profile = EphemeralProfile.Create();

        var window = new MainWindow(_profile);
        MainWindow = window;
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The profile stays null if startup failed before assignment.
        _profile?.Dispose();
        base.OnExit(e);
    }
}
