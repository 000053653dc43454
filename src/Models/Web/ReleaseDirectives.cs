using System.Text.RegularExpressions;

namespace LotsofLoot.Models.Web;

/// <summary>A compatibility directive of a release: the SPT versions, as an npm-style range, that it runs on.</summary>
public sealed record CompatibilityTag(string Range)
{
    public string Text => "SPT " + Range;
}

/// <summary>
/// Reads the directive lines of a release body, one a line: <c>Compatibility: SPT 4.0.x</c>.
/// </summary>
public static class ReleaseDirectives
{
    private static readonly Regex CompatibilityLine = new(
        @"^[ \t]*Compatibility:[ \t]*SPT[ \t]+(?<range>[^\r\n]*?)[ \t]*\r?$\n?",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled
    );

    public static IReadOnlyList<CompatibilityTag> ParseCompatibility(string? body) =>
        body is null ? [] : CompatibilityLine.Matches(body).Select(match => new CompatibilityTag(match.Groups["range"].Value)).ToList();

    public static string? Strip(string? body) => body is null ? null : CompatibilityLine.Replace(body, string.Empty);
}
