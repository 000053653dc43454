/*
 * Draws the plugin's home page with hand-written render-tree calls rather than Razor markup: a
 * browser title, then everything else inside LotsofLootLayout's child content. Data comes from two
 * injected services: GitHubReleaseService supplies the update flag, the LatestStable release, the
 * feed state and the release list, while ConfigService supplies the running mod version that the
 * banner and the timeline compare against. On initialization the component subscribes to the
 * release service's FeedChanged event and asks the service to load, each later event schedules a
 * re-render, and Dispose removes the subscription. The Refresh button asks the service for a
 * forced reload, and the resulting feed change redraws the timeline.
 */
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using LotsofLoot.Web.Components;
using LotsofLoot.Web.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SemanticVersioning;

namespace LotsofLoot.Web.Pages;

/// <summary>
/// Home dashboard — the plugin's front door. Shows the header and the update
/// banner at the top, then four cards for navigating into settings, then the
/// release timeline.
/// </summary>
[Route("/lotsofloot")]
[Layout(typeof(SPTarkov.Server.Web.Layout.BaseMudBlazorLayout))]
public class Home : ComponentBase, IDisposable
{
    /// <summary>
    /// Blazor's injection sets these before OnInitializedAsync runs; the default! initializer only
    /// quiets the nullable warning and is overwritten before any read.
    /// </summary>
    [Inject] private GitHubReleaseService ReleaseService { get; set; } = default!;
    [Inject] private ConfigService ConfigService { get; set; } = default!;

    /// <summary>
    /// The integer in each builder call is a sequence number that Blazor's diff uses to match
    /// frames between renders, so each call site keeps its own fixed number in source order. Each
    /// nested RenderFragment lambda writes to its own builder, so its numbers are independent of
    /// the outer builder's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle sets the browser tab title from its child content.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Home - Lots of Loot Redux")));
        builder.CloseComponent();
        // AddMarkupContent inserts its string as raw HTML without encoding; these
        // newline-and-space strings only add whitespace between elements.
        builder.AddMarkupContent(3, "\n\n");

        // The whole visible page is a single ChildContent fragment of LotsofLootLayout, so every
        // section below renders inside that layout.
        builder.OpenComponent<LotsofLootLayout>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            // Hero header
            page.OpenComponent<MudPaper>(6);
            page.AddComponentParameter(7, "Elevation", 0);
            page.AddComponentParameter(8, "Class", "lotsofloot-dashboard-hero spt-panel pa-5");
            page.AddAttribute(9, "ChildContent", (RenderFragment)(hero =>
            {
                hero.OpenElement(10, "div");
                hero.OpenComponent<MudText>(11);
                hero.AddComponentParameter(12, "Typo", Typo.overline);
                hero.AddComponentParameter(13, "Class", "spt-kicker");
                hero.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "Loot configuration")));
                hero.CloseComponent();
                hero.AddMarkupContent(16, "\n            ");
                hero.OpenComponent<MudText>(17);
                hero.AddComponentParameter(18, "Typo", Typo.h2);
                hero.AddComponentParameter(19, "Class", "spt-title");
                hero.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "Lots of Loot Redux")));
                hero.CloseComponent();
                hero.CloseElement();
            }));
            page.CloseComponent();

            // Update banner
            if (ReleaseService.UpdateAvailable)
            {
                var latest = ReleaseService.LatestStable;
                if (latest != null)
                {
                    page.OpenComponent<MudPaper>(22);
                    page.AddComponentParameter(23, "Elevation", 0);
                    page.AddComponentParameter(24, "Class", "lotsofloot-update-banner spt-panel pa-4");
                    page.AddAttribute(25, "ChildContent", (RenderFragment)(banner =>
                    {
                        banner.OpenComponent<MudIcon>(26);
                        banner.AddComponentParameter(27, "Icon", Icons.Material.Filled.SystemUpdateAlt);
                        banner.AddComponentParameter(28, "Color", Color.Warning);
                        banner.AddComponentParameter(29, "Size", Size.Large);
                        banner.CloseComponent();
                        banner.AddMarkupContent(30, "\n            ");
                        banner.OpenElement(31, "div");
                        banner.OpenElement(32, "strong");
                        // AddContent HTML-encodes its text, so a release title containing markup
                        // characters shows as plain text.
                        banner.AddContent(33, latest.DisplayTitle);
                        banner.AddContent(34, " is available");
                        banner.CloseElement();
                        banner.AddMarkupContent(35, "\n                ");
                        banner.OpenElement(36, "span");
                        // The version is interpolated through its ToString, giving a line like
                        // "You are running v" followed by the running version and a period.
                        banner.AddContent(37, $"You are running v{ConfigService.ModMetadata.Version}.");
                        banner.CloseElement();
                        banner.CloseElement();
                        // With a null or empty HtmlUrl the "Get it" button is left out, but the
                        // banner text still shows.
                        if (!string.IsNullOrEmpty(latest.HtmlUrl))
                        {
                            banner.OpenComponent<MudButton>(38);
                            banner.AddComponentParameter(39, "Href", latest.HtmlUrl);
                            banner.AddComponentParameter(40, "Target", "_blank");
                            banner.AddComponentParameter(41, "Variant", Variant.Filled);
                            banner.AddComponentParameter(42, "Color", Color.Warning);
                            banner.AddComponentParameter(43, "EndIcon", Icons.Material.Filled.OpenInNew);
                            banner.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "Get it")));
                            banner.CloseComponent();
                        }
                    }));
                    page.CloseComponent();
                }
            }

            // Navigation cards
            page.OpenElement(45, "nav");
            // The four anchor cards below share one structure: an icon span, a raw markup block
            // holding the title and blurb, and a trailing arrow icon.
            page.AddAttribute(46, "class", "lotsofloot-home-grid");
            page.AddAttribute(47, "aria-label", "Lots of Loot pages");

            page.OpenElement(48, "a");
            page.AddAttribute(49, "class", "lotsofloot-home-link spt-card");
            page.AddAttribute(50, "href", "/lotsofloot/settings/presets");
            page.OpenElement(51, "span");
            page.AddAttribute(52, "class", "lotsofloot-home-link-icon");
            page.OpenComponent<MudIcon>(53);
            page.AddComponentParameter(54, "Icon", Icons.Material.Filled.Bookmarks);
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(55, "\n            ");
            // This card text is static markup, so it is written as one raw HTML string rather than
            // as separate element calls.
            page.AddMarkupContent(56, "<span class=\"lotsofloot-home-link-copy\"><strong>Presets</strong><span>Load and manage complete configurations.</span></span>\n            ");
            page.OpenComponent<MudIcon>(57);
            page.AddComponentParameter(58, "Icon", Icons.Material.Filled.ArrowForward);
            page.AddComponentParameter(59, "Class", "lotsofloot-home-link-arrow");
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(60, "\n        ");

            page.OpenElement(61, "a");
            page.AddAttribute(62, "class", "lotsofloot-home-link spt-card");
            page.AddAttribute(63, "href", "/lotsofloot/settings/general");
            page.OpenElement(64, "span");
            page.AddAttribute(65, "class", "lotsofloot-home-link-icon");
            page.OpenComponent<MudIcon>(66);
            page.AddComponentParameter(67, "Icon", Icons.Material.Filled.Tune);
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(68, "\n            ");
            page.AddMarkupContent(69, "<span class=\"lotsofloot-home-link-copy\"><strong>General settings</strong><span>Control global spawning behavior.</span></span>\n            ");
            page.OpenComponent<MudIcon>(70);
            page.AddComponentParameter(71, "Icon", Icons.Material.Filled.ArrowForward);
            page.AddComponentParameter(72, "Class", "lotsofloot-home-link-arrow");
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(73, "\n        ");

            page.OpenElement(74, "a");
            page.AddAttribute(75, "class", "lotsofloot-home-link spt-card");
            page.AddAttribute(76, "href", "/lotsofloot/settings/loot");
            page.OpenElement(77, "span");
            page.AddAttribute(78, "class", "lotsofloot-home-link-icon");
            page.OpenComponent<MudIcon>(79);
            page.AddComponentParameter(80, "Icon", Icons.Material.Filled.Inventory2);
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(81, "\n            ");
            page.AddMarkupContent(82, "<span class=\"lotsofloot-home-link-copy\"><strong>Loot settings</strong><span>Tune locations, rooms, and containers.</span></span>\n            ");
            page.OpenComponent<MudIcon>(83);
            page.AddComponentParameter(84, "Icon", Icons.Material.Filled.ArrowForward);
            page.AddComponentParameter(85, "Class", "lotsofloot-home-link-arrow");
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(86, "\n        ");

            page.OpenElement(87, "a");
            page.AddAttribute(88, "class", "lotsofloot-home-link spt-card");
            page.AddAttribute(89, "href", "/lotsofloot/settings/pools");
            page.OpenElement(90, "span");
            page.AddAttribute(91, "class", "lotsofloot-home-link-icon");
            page.OpenComponent<MudIcon>(92);
            page.AddComponentParameter(93, "Icon", Icons.Material.Filled.Casino);
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(94, "\n            ");
            // The &amp; entity is needed because markup content is inserted unencoded; the browser
            // shows it as "Pools & containers".
            page.AddMarkupContent(95, "<span class=\"lotsofloot-home-link-copy\"><strong>Pools &amp; containers</strong><span>Bias spawn pools and static containers.</span></span>\n            ");
            page.OpenComponent<MudIcon>(96);
            page.AddComponentParameter(97, "Icon", Icons.Material.Filled.ArrowForward);
            page.AddComponentParameter(98, "Class", "lotsofloot-home-link-arrow");
            page.CloseComponent();
            page.CloseElement();
            // The first CloseElement ends the last anchor and the second ends the nav grid.
            page.CloseElement();
            page.AddMarkupContent(99, "\n\n    ");

            // Release timeline
            page.OpenElement(100, "section");
            // This must match the Id given to the "Updates" heading below, so the section's
            // accessible name comes from that heading; renaming one without the other breaks the
            // link.
            page.AddAttribute(101, "aria-labelledby", "release-timeline-heading");
            page.OpenElement(102, "div");
            page.AddAttribute(103, "class", "lotsofloot-section-heading");
            page.OpenElement(104, "div");
            page.OpenComponent<MudText>(105);
            page.AddComponentParameter(106, "Typo", Typo.overline);
            page.AddComponentParameter(107, "Class", "spt-kicker");
            page.AddAttribute(108, "ChildContent", (RenderFragment)(text => text.AddContent(109, "What's new")));
            page.CloseComponent();
            page.AddMarkupContent(110, "\n                ");
            page.OpenComponent<MudText>(111);
            page.AddComponentParameter(112, "Typo", Typo.h5);
            page.AddComponentParameter(113, "Id", "release-timeline-heading");
            page.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, "Updates")));
            page.CloseComponent();
            page.CloseElement();
            page.AddMarkupContent(116, "\n            ");
            page.OpenComponent<MudButton>(117);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // once OnRefreshClicked completes.
            page.AddComponentParameter(118, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRefreshClicked));
            // Disabled is evaluated at render time, so while the feed is Loading the button cannot
            // start another refresh from this page.
            page.AddComponentParameter(119, "Disabled", ReleaseService.State == ReleaseFeedState.Loading);
            page.AddComponentParameter(120, "Variant", Variant.Text);
            page.AddComponentParameter(121, "Color", Color.Secondary);
            page.AddComponentParameter(122, "Size", Size.Small);
            page.AddComponentParameter(123, "StartIcon", Icons.Material.Filled.Refresh);
            page.AddAttribute(124, "ChildContent", (RenderFragment)(text => text.AddContent(125, "Refresh")));
            page.CloseComponent();
            page.CloseElement();

            // The spinner appears only when loading with no releases yet; during a refresh of a
            // populated feed the state is Loading but the count is above zero, so control falls to
            // the final branch and the old list stays visible.
            if (ReleaseService.State == ReleaseFeedState.Loading && ReleaseService.Releases.Count == 0)
            {
                page.OpenComponent<MudPaper>(126);
                page.AddComponentParameter(127, "Elevation", 0);
                page.AddComponentParameter(128, "Class", "spt-panel pa-4 lotsofloot-release-status");
                page.AddAttribute(129, "ChildContent", (RenderFragment)(status =>
                {
                    status.OpenComponent<MudProgressCircular>(130);
                    status.AddComponentParameter(131, "Indeterminate", true);
                    status.AddComponentParameter(132, "Size", Size.Small);
                    status.AddComponentParameter(133, "Color", Color.Warning);
                    status.CloseComponent();
                    status.AddMarkupContent(134, "\n                ");
                    status.AddMarkupContent(135, "<span>Checking GitHub for releases...</span>");
                }));
                page.CloseComponent();
            }
            else if (ReleaseService.State == ReleaseFeedState.Unavailable)
            {
                page.OpenComponent<MudPaper>(136);
                page.AddComponentParameter(137, "Elevation", 0);
                page.AddComponentParameter(138, "Class", "spt-panel pa-4 lotsofloot-release-status");
                page.AddAttribute(139, "ChildContent", (RenderFragment)(status =>
                {
                    status.OpenComponent<MudIcon>(140);
                    status.AddComponentParameter(141, "Icon", Icons.Material.Filled.CloudOff);
                    status.AddComponentParameter(142, "Color", Color.Default);
                    status.CloseComponent();
                    status.AddMarkupContent(143, "\n                ");
                    status.AddMarkupContent(144, "<span>Couldn't reach GitHub. Release history will show up once this server is online.</span>");
                }));
                page.CloseComponent();
            }
            else
            {
                // The final branch covers every other state, including Loading with cached
                // entries; an empty Releases list renders an empty ordered list.
                page.OpenElement(145, "ol");
                page.AddAttribute(146, "class", "lotsofloot-timeline");
                // Every iteration reuses sequence numbers 147 to 187 and sets no key, so the diff
                // matches timeline items by position in the list.
                foreach (var release in ReleaseService.Releases)
                {
                    page.OpenElement(147, "li");
                    // The release the server is running gets an extra modifier class.
                    page.AddAttribute(148, "class", TimelineItemClass(release));
                    page.AddMarkupContent(149, "<span class=\"lotsofloot-timeline-marker\"></span>\n                        ");
                    page.OpenElement(150, "div");
                    page.AddAttribute(151, "class", "lotsofloot-timeline-card spt-card");
                    page.OpenElement(152, "div");
                    page.AddAttribute(153, "class", "lotsofloot-timeline-header");
                    page.OpenElement(154, "div");
                    page.OpenElement(155, "strong");
                    page.AddContent(156, release.DisplayTitle);
                    page.CloseElement();
                    page.AddMarkupContent(157, "\n                                    ");
                    page.OpenElement(158, "span");
                    // A release with no PublishedAt shows "Unreleased"; otherwise the format gives
                    // the day number, the full month name and a four-digit year.
                    page.AddContent(159, release.PublishedAt?.ToString("d MMMM yyyy") ?? "Unreleased");
                    page.CloseElement();
                    page.CloseElement();
                    page.AddMarkupContent(160, "\n                                ");
                    page.OpenElement(161, "div");
                    page.AddAttribute(162, "class", "lotsofloot-timeline-tags");
                    // The compatibility tags are parsed again from the release body on every
                    // render, giving one chip per tag in the order ParseCompatibility yields them.
                    foreach (var tag in ReleaseDirectives.ParseCompatibility(release.Body))
                    {
                        var matches = GitHubReleaseService.MatchesRunningPlatform(tag);
                        page.OpenComponent<MudChip<string>>(163);
                        page.AddComponentParameter(164, "Size", Size.Small);
                        // A chip is green with a tooltip only when MatchesRunningPlatform accepts
                        // the tag; otherwise it uses the default color.
                        page.AddComponentParameter(165, "Color", matches ? Color.Success : Color.Default);
                        page.AddComponentParameter(166, "Variant", Variant.Outlined);
                        // A null Title gives the chip no tooltip text.
                        page.AddComponentParameter(167, "Title", matches ? "Matches the server you are running" : null);
                        page.AddAttribute(168, "ChildContent", (RenderFragment)(text => text.AddContent(169, tag.Text)));
                        page.CloseComponent();
                    }
                    // This applies the same version check that chose the item's CSS class, so the
                    // "Running" chip and the highlighted marker always appear together.
                    if (IsRunningVersion(release))
                    {
                        page.OpenComponent<MudChip<string>>(170);
                        page.AddComponentParameter(171, "Size", Size.Small);
                        page.AddComponentParameter(172, "Color", Color.Success);
                        page.AddComponentParameter(173, "Variant", Variant.Outlined);
                        page.AddAttribute(174, "ChildContent", (RenderFragment)(text => text.AddContent(175, "Running")));
                        page.CloseComponent();
                    }
                    // Pre-release entries stay in the timeline and are only marked with this chip.
                    if (release.Prerelease)
                    {
                        page.OpenComponent<MudChip<string>>(176);
                        page.AddComponentParameter(177, "Size", Size.Small);
                        page.AddComponentParameter(178, "Color", Color.Info);
                        page.AddComponentParameter(179, "Variant", Variant.Outlined);
                        page.AddAttribute(180, "ChildContent", (RenderFragment)(text => text.AddContent(181, "Pre-release")));
                        page.CloseComponent();
                    }
                    // The GitHub link button is skipped for releases with no HtmlUrl.
                    if (!string.IsNullOrEmpty(release.HtmlUrl))
                    {
                        page.OpenComponent<MudIconButton>(182);
                        page.AddComponentParameter(183, "Href", release.HtmlUrl);
                        page.AddComponentParameter(184, "Target", "_blank");
                        page.AddComponentParameter(185, "Size", Size.Small);
                        page.AddComponentParameter(186, "Icon", Icons.Material.Filled.OpenInNew);
                        page.AddComponentParameter(187, "Title", "View on GitHub");
                        page.CloseComponent();
                    }
                    // These two CloseElement calls end the tag row and then the header row before
                    // the notes are added.
                    page.CloseElement();
                    page.CloseElement();
                    page.AddMarkupContent(188, "\n                            ");
                    // The full raw body goes to ReleaseNotes; the compatibility tags above are
                    // read from the same body.
                    page.OpenComponent<ReleaseNotes>(189);
                    page.AddComponentParameter(190, "Body", release.Body);
                    page.CloseComponent();
                    // The first call closes the timeline card div and the second closes the list
                    // item.
                    page.CloseElement();
                    page.CloseElement();
                }
                page.CloseElement();
            }
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once when this method first yields and again when it completes, so the first
    /// render may show the Loading state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the await means a FeedChanged raised while EnsureLoadedAsync is still
        // running also triggers a redraw.
        ReleaseService.FeedChanged += OnFeedChanged;
        await ReleaseService.EnsureLoadedAsync();
    }

    /// <summary>
    /// Removing the handler stops the service's delegate from holding this component and calling
    /// StateHasChanged on it after it has left the page.
    /// </summary>
    public void Dispose()
    {
        ReleaseService.FeedChanged -= OnFeedChanged;
    }

    private void OnFeedChanged()
    {
        // FeedChanged may be raised off the component's dispatcher, so StateHasChanged is queued
        // through InvokeAsync; the returned task is discarded, so the handler returns at once
        // without waiting for the render.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task OnRefreshClicked()
    {
        // The page keeps no release state of its own; the new data arrives through the service,
        // and the redraw comes from FeedChanged and from the EventCallback finishing.
        await ReleaseService.RefreshAsync(force: true);
    }

    private bool IsRunningVersion(GitHubRelease release)
    {
        // A tag that TryParseVersion cannot parse returns false, so that release is never marked
        // as running; otherwise the parsed version must equal ModMetadata.Version under the
        // version type's == operator.
        return GitHubReleaseService.TryParseVersion(release.TagName, out var version)
            && version == ConfigService.ModMetadata.Version;
    }

    private string TimelineItemClass(GitHubRelease release)
    {
        // The base class always appears, and the current-item modifier is added only for the
        // running version.
        return IsRunningVersion(release)
            ? "lotsofloot-timeline-item lotsofloot-timeline-item-current"
            : "lotsofloot-timeline-item";
    }
}
