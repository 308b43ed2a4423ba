using System;

namespace BroBrowser.Core.Security;

/// <summary>Decides whether a resource load should be blocked for privacy (tracking endpoints, trackers).</summary>
public sealed class PrivacyFilter
{
    /// <summary>
    /// Shared by every Evaluate call; the filter itself holds no other state.
    /// </summary>
    private readonly DomainBlocklist _domains;

    public PrivacyFilter(DomainBlocklist? domains = null)
    {
        _domains = domains ?? new DomainBlocklist();
    }

    /// <summary>Evaluates a resource URL against the tracker and tracking-endpoint rules.</summary>
    public PrivacyDecision Evaluate(string requestAddress)
    {
        // Only filter http(s) resources; leave other schemes alone.
        if (!Uri.TryCreate(requestAddress, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return PrivacyDecision.Allow;

        // Blocklist matches are checked before the endpoint table, so a listed tracker is reported
        // under its blocklist entry.
        var trackerMatch = _domains.MatchTracker(requestAddress);
        if (trackerMatch is not null)
            return new PrivacyDecision(true, trackerMatch);

        foreach (var endpoint in TrackingEndpoints)
        {
            // IdnHost gives the punycode form, so Unicode host spellings compare against the ASCII
            // domains in the table.
            if (HostMatches(uri.IdnHost, endpoint.Domain)
                && uri.AbsolutePath.StartsWith(endpoint.Path, StringComparison.OrdinalIgnoreCase))
            {
                // The reason string is domain plus path prefix, e.g. "facebook.com" + "/tr" gives
                // "facebook.com/tr".
                return new PrivacyDecision(true, endpoint.Domain + endpoint.Path);
            }
        }

        return PrivacyDecision.Allow;
    }

    /// <summary>
    /// Matches the domain itself or any subdomain; the leading dot keeps "notyoutube.com" from
    /// matching "youtube.com".
    /// </summary>
    internal static bool HostMatches(string host, string domain)
    {
        return host.Equals(domain, StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Path is a prefix, so "/tr" also matches "/track" on the same host.
    /// </summary>
    private sealed record TrackingEndpoint(string Domain, string Path);

    /// <summary>
    /// Known cross-site tracking-endpoint subresources (YouTube heartbeats, ad pings, social-pixel
    /// pings).
    /// </summary>
    private static readonly TrackingEndpoint[] TrackingEndpoints =
    {
        // YouTube telemetry / stats / ad pings.
        new("youtube.com", "/youtubei/v1/log_event"),
        new("youtube.com", "/api/stats/"),
        new("youtube.com", "/ptracking"),
        new("youtube.com", "/pagead/"),
        new("youtube.com", "/get_midroll_info"),
        new("youtube-nocookie.com", "/youtubei/v1/log_event"),
        new("youtube-nocookie.com", "/api/stats/"),
        new("youtube-nocookie.com", "/ptracking"),
        new("youtube.googleapis.com", "/youtubei/v1/log_event"),
        new("video.google.com", "/api/stats/"),

        // Social / ad pixel pings.
        new("facebook.com", "/tr"),
        new("google.com", "/pagead/"),
        new("google.ru", "/pagead/"),
        new("vk.com", "/rtrg"),
        new("vk.ru", "/rtrg"),
        new("tiktok.com", "/i18n/pixel/"),
    };
}
