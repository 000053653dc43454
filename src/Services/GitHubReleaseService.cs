using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using LotsofLoot.Models.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core;
using Version = SemanticVersioning.Version;

namespace LotsofLoot.Services;

public enum ReleaseFeedState
{
    Loading,
    Unavailable,
    Loaded
}

/// <summary>One entry of the GitHub releases list.</summary>
public class GitHubRelease
{
    [JsonPropertyName("tag_name")] public string TagName { get; init; } = string.Empty;
    [JsonPropertyName("name")] public string? Name { get; init; }
    [JsonPropertyName("html_url")] public string? HtmlUrl { get; init; }
    [JsonPropertyName("body")] public string? Body { get; init; }
    [JsonPropertyName("published_at")] public DateTimeOffset? PublishedAt { get; init; }
    [JsonPropertyName("prerelease")] public bool Prerelease { get; init; }

    public string DisplayTitle => string.IsNullOrWhiteSpace(Name) ? TagName : Name;
}

/// <summary>
/// The mod's releases, fetched from the GitHub releases list at the address of the setting
/// <c>LotsofLoot:ReleaseFeedUrl</c>; unset or unreachable, the feed is Unavailable.
/// </summary>
[Injectable]
public class GitHubReleaseService(ConfigService configService, IConfiguration configuration, ILogger<GitHubReleaseService> logger)
{
    public const string FeedUrlSetting = "LotsofLoot:ReleaseFeedUrl";

    private static readonly HttpClient Http = CreateClient();

    private readonly Lock gate = new();
    private Task? fetch;

    public ReleaseFeedState State { get; private set; } = ReleaseFeedState.Loading;

    /// <summary>In the order the feed gives them.</summary>
    public IReadOnlyList<GitHubRelease> Releases { get; private set; } = [];

    /// <summary>The highest-versioned release that is no pre-release.</summary>
    public GitHubRelease? LatestStable => Releases
        .Where(release => !release.Prerelease && TryParseVersion(release.TagName, out _))
        .MaxBy(release => TryParseVersion(release.TagName, out var version) ? version : null);

    public bool UpdateAvailable =>
        LatestStable is { } latest && TryParseVersion(latest.TagName, out var version) && version > configService.ModMetadata.Version;

    public event Action? FeedChanged;

    /// <summary>Fetches the list the first time only.</summary>
    public Task EnsureLoadedAsync() => RefreshAsync(force: false);

    /// <summary>Fetches the list again when forced, or when it was never fetched; joins a fetch that is running.</summary>
    public Task RefreshAsync(bool force)
    {
        lock (gate)
        {
            if (fetch is null || force && fetch.IsCompleted)
            {
                fetch = FetchAsync();
            }

            return fetch;
        }
    }

    /// <summary>Reads tags such as "v1.2.3" and "1.2.3".</summary>
    public static bool TryParseVersion(string? tag, out Version version)
    {
        version = null!;
        return tag is not null && Version.TryParse(tag.StartsWith('v') || tag.StartsWith('V') ? tag[1..] : tag, out version);
    }

    /// <summary>Whether the running server's version lies in the tag's range.</summary>
    public static bool MatchesRunningPlatform(CompatibilityTag tag) =>
        SemanticVersioning.Range.TryParse(tag.Range, out var range) && range.IsSatisfied(ServerInfo.Version);

    private async Task FetchAsync()
    {
        SetState(ReleaseFeedState.Loading);
        var url = configuration[FeedUrlSetting];
        if (string.IsNullOrWhiteSpace(url))
        {
            SetState(ReleaseFeedState.Unavailable);
            return;
        }

        try
        {
            Releases = await Http.GetFromJsonAsync<List<GitHubRelease>>(url) ?? [];
            SetState(ReleaseFeedState.Loaded);
        }
        catch (Exception ex)
        {
            logger.LogWarning("Could not fetch the releases from {Url}: {Error}", url, ex.Message);
            SetState(ReleaseFeedState.Unavailable);
        }
    }

    private void SetState(ReleaseFeedState state)
    {
        State = state;
        FeedChanged?.Invoke();
    }

    private static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        // GitHub refuses requests without a user agent.
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("LotsofLoot", "1.0"));
        return client;
    }
}
