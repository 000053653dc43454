/*
 * Checks the settings text filter in two ways. One test renders the Loot page, types into its
 * filter box and reads which option titles and collection headers are still shown. The other calls
 * SettingsFilter.Matches directly with several filter strings against one fixed option.
 */
using LotsofLoot.Models.Web;
using LotsofLoot.Web.Pages.Settings;

namespace LotsofLoot.Tests;

public class FilterTests : EditorContext
{
    [Fact]
    public void LootFilterHidesEditorsAndMapsThatMissTheText()
    {
        var page = Render<Loot>();
        // Queries the markup again on each call, so every assertion sees what was rendered after
        // the latest input.
        List<string> Titles() => page.FindAll(".lotsofloot-option-title, .lotsofloot-collection-header h6").Select(title => title.TextContent.Trim()).ToList();
        var all = Titles().Count;

        page.Find(".lotsofloot-filter input").Input("limit");
        page.WaitForAssertion(() => Assert.Equal(
            [.. Enumerable.Repeat("Loot generator limit", 13), "Container spawn limits"], Titles()));

        page.Find(".lotsofloot-filter input").Input("Woods");
        page.WaitForAssertion(() => Assert.Equal(
            ["Loose loot multiplier", "Static loot multiplier", "Ref room loot multiplier", "Loot generator limit"], Titles()));

        page.Find(".lotsofloot-filter input").Input("");
        // Clearing the filter must bring back exactly the number of titles counted before any
        // filtering.
        page.WaitForAssertion(() => Assert.Equal(all, Titles().Count));
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("   ", true)]
    [InlineData("  LOOSE ", true)]
    [InlineData("Customs", true)]
    [InlineData("woodsx", false)]
    public void MatchesWhenAnyFieldContainsTheTrimmedText(string? filter, bool matches)
    {
        Assert.Equal(matches, SettingsFilter.Matches(filter, "Loose loot multiplier", null, "Loot.Locations.CustomsLooseLootMultiplier"));
    }
}
