using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BroBrowser.Core.Security;
using BroBrowser.Windows.Infrastructure;
using BroBrowser.Windows.Security;
using Microsoft.Web.WebView2.Core;

namespace BroBrowser.Windows;

public partial class MainWindow : Window
{
    private readonly EphemeralProfile _profile;
    private readonly PrivacyFilter _filter = new();

    /// <summary>Id of the registered YouTube script while ad blocking is on, kept to remove it again.</summary>
    private string? _youTubeScriptId;

    public MainWindow(EphemeralProfile profile)
    {
        _profile = profile;
        InitializeComponent();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Cookies, cache and history live only in the profile folder, which App deletes on exit.
        var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: _profile.Directory);
        await Browser.EnsureCoreWebView2Async(environment);

        var core = Browser.CoreWebView2;
        core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
        core.WebResourceRequested += OnWebResourceRequested;
        core.NavigationStarting += OnNavigationStarting;
        core.DOMContentLoaded += OnDomContentLoaded;
        core.SourceChanged += (_, _) => AddressBox.Text = core.Source;
        await ApplyAdBlockAsync();
    }

    private void OnAddressKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || Browser.CoreWebView2 is null) return;

        var text = AddressBox.Text.Trim();
        if (text.Length == 0) return;
        if (!text.Contains("://")) text = "https://" + text;
        if (Uri.TryCreate(text, UriKind.Absolute, out var address))
            Browser.CoreWebView2.Navigate(address.AbsoluteUri);
    }

    private void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var decision = _filter.Evaluate(e.Request.Uri);
        if (decision.ShouldBlock)
        {
            // An empty local answer: the request never leaves the machine.
            e.Response = Browser.CoreWebView2.Environment.CreateWebResourceResponse(
                null, 403, "Blocked: " + decision.Rule, string.Empty);
        }
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var address)) return;

        // The sanitizer returns the same instance when it removed nothing.
        var clean = TrackingParameterSanitizer.RemoveKnownTrackingParameters(address);
        if (ReferenceEquals(clean, address)) return;
        e.Cancel = true;
        Browser.CoreWebView2.Navigate(clean.AbsoluteUri);
    }

    private async void OnDomContentLoaded(object? sender, CoreWebView2DOMContentLoadedEventArgs e)
    {
        if (AdBlockBox.IsChecked == true)
            await Browser.CoreWebView2.ExecuteScriptAsync(AdBlockScripts.Sites);
    }

    private async void OnAdBlockClicked(object sender, RoutedEventArgs e)
    {
        // Before initialisation OnLoaded applies the box's state itself.
        if (Browser.CoreWebView2 is not null)
            await ApplyAdBlockAsync();
    }

    private async Task ApplyAdBlockAsync()
    {
        var core = Browser.CoreWebView2;
        if (AdBlockBox.IsChecked == true)
        {
            // YouTube must wrap JSON.parse before the page's own scripts run; the page already shown
            // gets both scripts now.
            _youTubeScriptId = await core.AddScriptToExecuteOnDocumentCreatedAsync(AdBlockScripts.YouTube);
            await core.ExecuteScriptAsync(AdBlockScripts.YouTube);
            await core.ExecuteScriptAsync(AdBlockScripts.Sites);
        }
        else if (_youTubeScriptId is not null)
        {
            core.RemoveScriptToExecuteOnDocumentCreated(_youTubeScriptId);
            _youTubeScriptId = null;
            await core.ExecuteScriptAsync(AdBlockScripts.Disable);
        }
    }
}
