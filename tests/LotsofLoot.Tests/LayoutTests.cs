/*
 * Renders settings pages and LotsofLootLayout after pointing the NavigationManager at a URL. It
 * checks which app bar link carries the active class and that page bodies omit the mod title. It
 * also checks that the settings menu lists the four settings routes in order.
 */
using LotsofLoot.Web.Layouts;
using LotsofLoot.Web.Pages.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace LotsofLoot.Tests;

public class LayoutTests : EditorContext
{
    [Fact]
    public void SettingsPageShowsTheAppbarLinksWithSettingsMarked()
    {
        // The marked section follows the current URI, so navigation happens before rendering.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/lotsofloot/settings/general");
        var page = Render<General>();

        Assert.Equal("Home", page.Find(".lotsofloot-nav a[href='/lotsofloot']").TextContent.Trim());
        var active = Assert.Single(page.FindAll(".lotsofloot-nav-active"));
        Assert.Contains("Settings", active.TextContent);
        Assert.DoesNotContain("Lots of Loot Redux", page.Find(".lotsofloot-content").TextContent);
        Assert.DoesNotContain("Lots of Loot Redux", Render<Presets>().Markup);

        page.Find(".lotsofloot-nav .mud-menu button").Click();
        // Menu items render in the popover provider rather than inside the page, so they are
        // looked up through Popovers once the menu opens.
        Popovers.WaitForAssertion(() => Assert.Equal(
            ["/lotsofloot/settings/presets", "/lotsofloot/settings/general", "/lotsofloot/settings/loot", "/lotsofloot/settings/pools"],
            Popovers.FindAll("a.mud-menu-item").Select(link => link.GetAttribute("href"))));
    }

    [Theory]
    [InlineData("/lotsofloot", "Home")]
    [InlineData("/lotsofloot/", "Home")]
    [InlineData("/lotsofloot/settings/pools", "Settings")]
    [InlineData("/lotsofloot/other", null)]
    public void AppbarMarksTheCurrentSection(string url, string? marked)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);

        var layout = Render<LotsofLootLayout>(parameters => parameters.AddChildContent("<p>body</p>"));

        var active = layout.FindAll(".lotsofloot-nav-active");
        if (marked is null)
        {
            Assert.Empty(active);
        }
        else
        {
            Assert.Contains(marked, Assert.Single(active).TextContent);
        }
    }
}
