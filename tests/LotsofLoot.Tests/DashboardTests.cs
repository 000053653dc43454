using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using LotsofLoot.Web.Components;
using LotsofLoot.Web.Pages;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace LotsofLoot.Tests;

/// <summary>A releases list on this machine, serving the stand-in host's data file unless told otherwise.</summary>
public sealed class FeedServer : IDisposable
{
    private readonly WebApplication app;
    private int requests;

    public FeedServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        app = builder.Build();
        app.MapGet("/releases", () =>
        {
            Interlocked.Increment(ref requests);
            return Results.Content(Body, "application/json", statusCode: Status);
        });
        app.StartAsync().GetAwaiter().GetResult();
    }

    public string Body { get; set; } = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "releases.json"));

    public int Status { get; set; } = StatusCodes.Status200OK;

    public int Requests => requests;

    public string Url => app.Urls.First() + "/releases";

    public void Dispose() => app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}

public class DashboardTests : EditorContext
{
    private readonly FeedServer feed;

    public DashboardTests() : this(new FeedServer())
    {
    }

    private DashboardTests(FeedServer feed) : base(feed.Url) => this.feed = feed;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        feed.Dispose();
    }

    private GitHubReleaseService ServiceFor(string? url) => new(ConfigService, FeedSettings(url), NullLogger<GitHubReleaseService>.Instance);

    [Fact]
    public void DashboardShowsTheUpdateBannerAndTheTimelineInFeedOrder()
    {
        var page = Render<Home>();

        page.WaitForAssertion(() => Assert.Equal(
            ["v3.4.0 beta 1", "Lots of Loot v3.3.0", "Lots of Loot v3.2.0", "nightly-2026-09", "Lots of Loot v3.1.0"],
            page.FindAll(".lotsofloot-timeline-header strong").Select(title => title.TextContent)));
        var banner = page.Find(".lotsofloot-update-banner").TextContent;
        Assert.Contains("Lots of Loot v3.3.0 is available", banner);
        Assert.Contains("You are running v3.2.0.", banner);

        var items = page.FindAll(".lotsofloot-timeline-item");
        Assert.Contains("Running", Assert.Single(page.FindAll(".lotsofloot-timeline-item-current")).TextContent);
        Assert.Equal([true, false, false, true, false], items.Select(item => item.TextContent.Contains("Pre-release")));
        var chips = items[1].QuerySelectorAll(".mud-chip");
        Assert.Equal(["SPT 4.0.x", "SPT 4.1.x"], chips.Select(chip => chip.TextContent.Trim()));
        Assert.Contains("mud-chip-color-success", chips[0].ClassName);
        Assert.Contains("mud-chip-color-default", chips[1].ClassName);
        Assert.DoesNotContain("Compatibility:", page.Markup);

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Refresh").Click();
        page.WaitForAssertion(() => Assert.Equal(2, feed.Requests));
    }

    [Fact]
    public void DashboardSaysGitHubCouldNotBeReachedWhenTheFeedFails()
    {
        feed.Status = StatusCodes.Status500InternalServerError;

        var page = Render<Home>();

        page.WaitForAssertion(() => Assert.Contains("Couldn't reach GitHub", page.Find(".lotsofloot-release-status").TextContent));
        Assert.Empty(page.FindAll(".lotsofloot-update-banner"));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("http://127.0.0.1:1/releases")]
    public async Task FeedIsUnavailableWhenItsAddressIsUnsetOrUnreachable(string? url)
    {
        var service = ServiceFor(url);

        await service.EnsureLoadedAsync();

        Assert.Equal(ReleaseFeedState.Unavailable, service.State);
        Assert.False(service.UpdateAvailable);
    }

    [Fact]
    public async Task LatestStableIsTheHighestParsedStableReleaseAndEqualIsNoUpdate()
    {
        feed.Body = """
            [{ "tag_name": "v3.1.0" }, { "tag_name": "3.2.0", "name": "Current" },
             { "tag_name": "v9.0.0", "prerelease": true }, { "tag_name": "latest" }]
            """;
        var service = ServiceFor(feed.Url);

        await service.EnsureLoadedAsync();
        await service.EnsureLoadedAsync();

        Assert.Equal(ReleaseFeedState.Loaded, service.State);
        Assert.Equal("Current", service.LatestStable?.DisplayTitle);
        Assert.False(service.UpdateAvailable);
        Assert.Equal(1, feed.Requests);
    }

    [Theory]
    [InlineData("v1.2.3", "1.2.3")]
    [InlineData("1.2.3", "1.2.3")]
    [InlineData("v3.4.0-beta.1", "3.4.0-beta.1")]
    [InlineData("nightly-2026-09", null)]
    [InlineData("v1.2", null)]
    [InlineData("", null)]
    public void TryParseVersionReadsPlainAndPrefixedTags(string tag, string? expected)
    {
        Assert.Equal(expected is not null, GitHubReleaseService.TryParseVersion(tag, out var version));
        Assert.Equal(expected, version?.ToString());
    }

    [Theory]
    [InlineData("4.0.x", true)]
    [InlineData(">=4.0.0 <4.1.0", true)]
    [InlineData("4.1.x", false)]
    [InlineData("no range", false)]
    public void CompatibilityTagMatchesTheRunningServerVersion(string range, bool matches)
    {
        Assert.Equal(matches, GitHubReleaseService.MatchesRunningPlatform(new CompatibilityTag(range)));
    }

    [Fact]
    public void DirectivesAreParsedAndStrippedFromTheBody()
    {
        const string body = "## Added\r\n- thing\r\nCompatibility: SPT 4.0.x\r\n  compatibility:  spt ~4.1.0  \nSee Compatibility: SPT 1.0.0\n";

        Assert.Equal(["SPT 4.0.x", "SPT ~4.1.0"], ReleaseDirectives.ParseCompatibility(body).Select(tag => tag.Text));
        Assert.Equal("## Added\r\n- thing\r\nSee Compatibility: SPT 1.0.0\n", ReleaseDirectives.Strip(body));
        Assert.Empty(ReleaseDirectives.ParseCompatibility(null));
        Assert.Null(ReleaseDirectives.Strip(null));
    }

    [Fact]
    public void ReleaseNotesRenderBlocksAndSafeLinks()
    {
        var notes = Render<ReleaseNotes>(parameters => parameters.Add(component => component.Body, """
            # Title
            - one [docs](https://example.com/docs)
            - see https://github.com/owner/repo/pull/42.

            Thanks @someone and [bad](javascript:alert(1))
            mail a@b.c
            Compatibility: SPT 4.0.x
            """));

        Assert.Equal("Title", notes.Find(".lotsofloot-release-heading").TextContent);
        Assert.Equal(["one docs", "see #42."], notes.FindAll(".lotsofloot-release-list li").Select(item => item.TextContent));
        Assert.Equal(
            [("docs", "https://example.com/docs"), ("#42", "https://github.com/owner/repo/pull/42"), ("@someone", "https://github.com/someone")],
            notes.FindAll("a").Select(link => (link.TextContent, link.GetAttribute("href"))));
        Assert.Equal("Thanks @someone and [bad](javascript:alert(1)) mail a@b.c", notes.Find(".lotsofloot-release-text").TextContent);
        Assert.DoesNotContain("Compatibility", notes.Markup);
    }

    [Fact]
    public void ReleaseNotesStopAtTheBlockLimit()
    {
        var notes = Render<ReleaseNotes>(parameters => parameters
            .Add(component => component.Body, "one\n\ntwo\n\nthree")
            .Add(component => component.MaxBlocks, 2));
        var empty = Render<ReleaseNotes>(parameters => parameters.Add(component => component.Body, "Compatibility: SPT 4.0.x"));

        Assert.Equal(["one", "two"], notes.FindAll("p").Select(block => block.TextContent));
        Assert.Equal("No release notes.", empty.Find("p").TextContent);
    }
}
