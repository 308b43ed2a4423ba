namespace BroBrowser.Core.Security;

/// <summary>
/// Represents a decision from the privacy shield about whether to block content.
/// </summary>
/// <param name="ShouldBlock">Whether the content should be blocked.</param>
/// <param name="Rule">Name or match pattern that triggered the decision.</param>
public sealed record PrivacyDecision(bool ShouldBlock, string Rule)
{
    /// <summary>
    /// Represents an allowed (not blocked) request.
    /// </summary>
    public static readonly PrivacyDecision Allow = new(false, string.Empty);
}
