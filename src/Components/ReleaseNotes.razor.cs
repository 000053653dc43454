/*
 * Turns a markdown-like release-notes body into a capped list of heading, list and paragraph
 * blocks, and renders each line's links. OnParametersSet runs Body through ReleaseDirectives.Strip
 * and Parse on every parameter change and stores the result in Blocks. RenderInline splits a line
 * with ParseInline into plain text and anchors that open in a new tab.
 */
using System.Text.RegularExpressions;
using LotsofLoot.Models.Web;
using Microsoft.AspNetCore.Components;

namespace LotsofLoot.Web.Components;

public partial class ReleaseNotes : ComponentBase
{
    /// <summary>
    /// Alternatives are a [label](target) link, a bare http(s) URL, or an @ mention of 1 to 39
    /// letters, digits or inner hyphens not preceded by a word character, so "me@host" is not a
    /// mention.
    /// </summary>
    private static readonly Regex InlinePattern = new(
        @"\[(?<label>[^\]]+)\]\((?<target>[^\s)]+)\)|(?<url>https?://[^\s<>]+)|(?<!\w)@(?<user>[A-Za-z0-9](?:[A-Za-z0-9-]{0,37}[A-Za-z0-9])?)",
        RegexOptions.Compiled
    );
    private static readonly Regex PullRequestPattern = new(
        @"^https?://github\.com/[^/]+/[^/]+/pull/(?<number>\d+)/?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );
    private static readonly Regex ComparePattern = new(
        @"^https?://github\.com/[^/]+/[^/]+/compare/(?<range>[^/?#]+)/?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    [Parameter]
    public string? Body { get; set; }
    [Parameter]
    public int MaxBlocks { get; set; } = 12;

    private List<Block> Blocks = [];

    protected override void OnParametersSet() =>
        Blocks = Parse(ReleaseDirectives.Strip(Body), MaxBlocks);

    private RenderFragment RenderInline(string line) => builder =>
    {
        foreach (var segment in ParseInline(line))
        {
            if (segment.Href is null)
                builder.AddContent(0, segment.Text);
            else
            {
                builder.OpenElement(0, "a");
                builder.AddAttribute(1, "href", segment.Href);
                builder.AddAttribute(2, "title", segment.Title);
                builder.AddAttribute(3, "target", "_blank");
                builder.AddAttribute(4, "rel", "noopener noreferrer");
                builder.AddContent(5, segment.Text);
                builder.CloseElement();
            }
        }
    };

    private static List<Segment> ParseInline(string line)
    {
        var segments = new List<Segment>();
        var position = 0;
        foreach (Match match in InlinePattern.Matches(line))
        {
            var segment = ToSegment(match);
            // A rejected match does not advance position, so its raw text is emitted with the
            // following plain text.
            if (segment is null) continue;
            if (match.Index > position) segments.Add(new(Clean(line[position..match.Index])));
            segments.Add(segment);
            // A bare URL ends where its trimmed href ends, so the punctuation after it stays as text.
            position = match.Index + (match.Groups["url"].Success ? segment.Href!.Length : match.Length);
        }
        if (position < line.Length) segments.Add(new(Clean(line[position..])));
        return segments;
    }

    private static Segment? ToSegment(Match match)
    {
        if (match.Groups["user"].Success)
        {
            var user = match.Groups["user"].Value;
            var url = $"https://github.com/{user}";
            return new("@" + user, url, url);
        }
        if (match.Groups["url"].Success)
        {
            var url = match.Groups["url"].Value.TrimEnd('.', ',', ';', ':', '!', '?', ')');
            return IsSafeUrl(url) ? new(Shorten(url), url, url) : null;
        }
        var target = match.Groups["target"].Value;
        // Only absolute http or https targets become links; a target such as mailto: returns null
        // and stays text.
        return IsSafeUrl(target) ? new(Clean(match.Groups["label"].Value), target, target) : null;
    }

    private static bool IsSafeUrl(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    private static string Shorten(string url)
    {
        var pull = PullRequestPattern.Match(url);
        if (pull.Success) return "#" + pull.Groups["number"].Value;
        var compare = ComparePattern.Match(url);
        if (compare.Success) return compare.Groups["range"].Value;
        var text = new Uri(url).GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.Query, UriFormat.Unescaped);
        if (text.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) text = text[4..];
        return text.Length <= 52 ? text : text[..49] + "...";
    }

    /// <summary>
    /// A "#" line becomes a one-line heading block, consecutive "- ", "* " or "+ " items share a
    /// list block, and other consecutive lines share a paragraph block. A blank line or heading
    /// closes the open block. A null or whitespace-only body gives no blocks.
    /// </summary>
    private static List<Block> Parse(string? body, int maxBlocks)
    {
        if (string.IsNullOrWhiteSpace(body)) return [];
        var blocks = new List<Block>();
        Block? current = null;
        foreach (var raw in body.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
            {
                current = null;
                continue;
            }
            if (line.StartsWith('#'))
            {
                blocks.Add(new(true, false, [line.TrimStart('#').Trim()]));
                current = null;
            }
            else if (line.StartsWith("- ") || line.StartsWith("* ") || line.StartsWith("+ "))
            {
                // A new list starts when no block is open or the open one is a paragraph.
                if (current is not { IsList: true }) blocks.Add(current = new(false, true, []));
                current.Lines.Add(line[2..].Trim());
            }
            else
            {
                if (current is not { IsList: false } || current.IsList) blocks.Add(current = new(false, false, []));
                current.Lines.Add(line);
            }
            // Scanning stops once the count passes the cap. Take then drops the extra block, so
            // with maxBlocks 12 at most 12 are returned.
            if (blocks.Count > maxBlocks) break;
        }
        return blocks.Take(maxBlocks).ToList();
    }

    /// <summary>
    /// Removes every "**", "`" and "__", paired or not; mention and bare-URL text is never cleaned.
    /// </summary>
    private static string Clean(string text) =>
        text.Replace("**", string.Empty).Replace("`", string.Empty).Replace("__", string.Empty);

    private sealed record Block(bool IsHeading, bool IsList, List<string> Lines);
    private sealed record Segment(string Text, string? Href = null, string? Title = null);
}
