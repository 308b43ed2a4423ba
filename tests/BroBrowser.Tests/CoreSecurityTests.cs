/*
 * Checks PrivacyFilter decisions and TrackingParameterSanitizer output for sample addresses.
 */
using System;
using BroBrowser.Core.Security;
using Xunit;

namespace BroBrowser.Tests;

public class CoreSecurityTests
{
    [Fact]
    public void FilterBlocksListedTrackersAndEndpointsUnderTheirRule()
    {
        var filter = new PrivacyFilter();

        // A subdomain of a listed host is blocked under the list entry itself, and a path rule
        // still matches when a query string follows it.
        Assert.Equal(new PrivacyDecision(true, "doubleclick.net"),
            filter.Evaluate("https://stats.g.doubleclick.net/j/collect"));
        Assert.Equal(new PrivacyDecision(true, "facebook.com/tr"),
            filter.Evaluate("https://www.facebook.com/tr?id=1"));
    }

    /// <summary>
    /// A host that merely ends with the same letters, another path on a path-rule host, and an ftp
    /// address on a tracker host all yield Allow.
    /// </summary>
    [Theory]
    [InlineData("https://notdoubleclick.net/j/collect")]
    [InlineData("https://www.facebook.com/profile")]
    [InlineData("ftp://stats.g.doubleclick.net/j/collect")]
    public void FilterAllowsLookAlikesOtherPathsAndOtherSchemes(string address)
    {
        Assert.Equal(PrivacyDecision.Allow, new PrivacyFilter().Evaluate(address));
    }

    [Fact]
    public void SanitizerRemovesTrackingParametersAndKeepsTheRest()
    {
        // Tracking names are removed even when written with a percent escape, while kept values
        // keep their original encoding and the fragment survives.
        var address = new Uri("https://example.com/a?utm_source=x&q=a%20b%2Bc&fbclid=1&%66bclid=2&id=7#top");

        Assert.Equal("https://example.com/a?q=a%20b%2Bc&id=7#top",
            TrackingParameterSanitizer.RemoveKnownTrackingParameters(address).AbsoluteUri);
    }

    [Fact]
    public void SanitizerReturnsTheSameInstanceOrAnAddressWithoutQuery()
    {
        var untouched = new Uri("https://example.com/a?q=1");
        // Identity is asserted, not just equality, because the navigation handler compares
        // references to decide whether to redirect.
        Assert.Same(untouched, TrackingParameterSanitizer.RemoveKnownTrackingParameters(untouched));

        var allTracking = new Uri("https://example.com/a?utm_medium=x&gclid=1");
        Assert.Equal("https://example.com/a",
            TrackingParameterSanitizer.RemoveKnownTrackingParameters(allTracking).AbsoluteUri);
    }
}
