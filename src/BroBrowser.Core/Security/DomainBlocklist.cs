using System;

namespace BroBrowser.Core.Security;

/// <summary>Built-in list of well-known tracker and ad domains; it never changes after construction.</summary>
public sealed class DomainBlocklist
{
    private static readonly string[] Trackers =
    {
        // Google ads and analytics.
        "doubleclick.net", "google-analytics.com", "googletagmanager.com", "googlesyndication.com",
        "googleadservices.com", "adservice.google.com",

        // Other ad networks and analytics.
        "adnxs.com", "criteo.com", "criteo.net", "taboola.com", "outbrain.com", "scorecardresearch.com",
        "quantserve.com", "hotjar.com", "mixpanel.com", "amplitude.com", "segment.io", "adsrvr.org",
        "moatads.com", "pubmatic.com", "rubiconproject.com", "connect.facebook.net", "ads-twitter.com",
        "analytics.tiktok.com",

        // Yandex and VK trackers.
        "mc.yandex.ru", "an.yandex.ru", "top-fwz1.mail.ru", "ad.mail.ru", "adfox.ru",
    };

    /// <summary>
    /// Returns the list entry that is the request's host or a parent domain of it, or null when
    /// nothing matches or the address is not absolute.
    /// </summary>
    public string? MatchTracker(string requestAddress)
    {
        if (!Uri.TryCreate(requestAddress, UriKind.Absolute, out var uri))
            return null;

        foreach (var domain in Trackers)
        {
            if (PrivacyFilter.HostMatches(uri.IdnHost, domain))
                return domain;
        }

        return null;
    }
}
