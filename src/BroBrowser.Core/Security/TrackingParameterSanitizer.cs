/*
 * Removes click-tracking query parameters from absolute http(s) URLs. The query is split on '&',
 * each part's name is decoded and tested, and the URL is rebuilt from the surviving parts in their
 * original raw form, only when at least one part was dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BroBrowser.Core.Security;

public static class TrackingParameterSanitizer
{
    /// <summary>
    /// Matching ignores case, so "FBCLID" is stripped too.
    /// </summary>
    private static readonly HashSet<string> KnownParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        "fbclid", "gclid", "dclid", "gbraid", "wbraid", "msclkid", "yclid", "_openstat",
        "mc_cid", "mc_eid", "vero_id", "wickedid", "twclid", "ttclid", "igshid", "srsltid"
    };

    public static Uri RemoveKnownTrackingParameters(Uri address)
    {
        if (!address.IsAbsoluteUri
            || (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps)
            || string.IsNullOrEmpty(address.Query))
        {
            return address;
        }

        // Preserve the original lexical / percent-encoding form of the
        // parameters that are *not* being stripped.
        var parts = address.Query[1..].Split('&', StringSplitOptions.RemoveEmptyEntries);
        var cleanParts = parts.Where(part => !IsTrackingParameter(GetName(part))).ToArray();
        // If no part was dropped, the original Uri is returned unchanged.
        if (cleanParts.Length == parts.Length)
        {
            return address;
        }

        // If every part was a tracking parameter, the query is set to an empty string.
        return new UriBuilder(address) { Query = string.Join("&", cleanParts) }.Uri;
    }

    private static string GetName(string queryPart)
    {
        var equals = queryPart.IndexOf('=');
        var raw = equals < 0 ? queryPart : queryPart[..equals];
        try
        {
            // For example, "%75tm_source=x" decodes to "utm_source"; if unescaping throws, the raw
            // name is used instead.
            return Uri.UnescapeDataString(raw).Trim();
        }
        catch (UriFormatException)
        {
            return raw;
        }
    }

    private static bool IsTrackingParameter(string name)
    {
        if (name.StartsWith("utm_", StringComparison.OrdinalIgnoreCase)) return true;
        return KnownParameters.Contains(name);
    }
}
