/*
 * Covers how edits on the settings pages become pending changes in EditablePresetHolder, and how
 * Save, Reload and the changes drawer settle them. Page tests flip an option through its input and
 * read the unsaved-count chip. They then compare the preset file on disk, ConfigService's loaded
 * config and the holder's pending list. The last test drives a standalone holder directly.
 */
using System.Text.Json.Nodes;
using AngleSharp.Dom;
using LotsofLoot.Models.Config;
using LotsofLoot.Web.Pages.Settings;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace LotsofLoot.Tests;

public class PendingChangesTests : EditorContext
{
    private static IElement Button(IRenderedComponent<General> page, string text) =>
        page.FindAll("button").Single(button => button.TextContent.Trim() == text);

    /// <summary>
    /// Finds the option row by its label text and ticks its checkbox, which records one pending
    /// change.
    /// </summary>
    private static void SwitchLootOverlayOn(IRenderedComponent<General> page) =>
        page.FindAll(".lotsofloot-option-boolean")
            .Single(option => option.TextContent.Contains("Enable loot overlay"))
            .QuerySelector("input")!.Change(true);

    [Fact]
    public void SaveWritesTheChangedSettingToThePresetFile()
    {
        var page = Render<General>();
        SwitchLootOverlayOn(page);
        Assert.Equal("1 unsaved", page.Find(".lotsofloot-actions .mud-chip").TextContent.Trim());

        Button(page, "Save").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".lotsofloot-actions .mud-chip")));
        // Saving must reach both the preset file on disk and the loaded config, and leave nothing
        // pending.
        var saved = JsonNode.Parse(ReadModFile("Presets/default.json"))!;
        Assert.True(saved["general"]!["allowLootOverlay"]!.GetValue<bool>());
        Assert.True(ConfigService.LotsofLootPresetConfig.General.AllowLootOverlay);
        Assert.Empty(ConfigService.EditablePresetHolder.GetPendingChanges());
    }

    [Fact]
    public void SaveThatFailsKeepsTheEditsPending()
    {
        var page = Render<General>();
        SwitchLootOverlayOn(page);
        // Deleting the Presets folder after the edit makes the write fail once Save is clicked.
        Directory.Delete(ModFile("Presets"), recursive: true);

        Button(page, "Save").Click();

        page.WaitForAssertion(() => Assert.Contains(
            Services.GetRequiredService<ISnackbar>().ShownSnackbars,
            snackbar => snackbar.Message!.StartsWith("Could not save the preset")));
        // A failed save keeps the edit pending and leaves the loaded config at its old value.
        Assert.Single(ConfigService.EditablePresetHolder.GetPendingChanges());
        Assert.False(ConfigService.LotsofLootPresetConfig.General.AllowLootOverlay);
    }

    [Fact]
    public void LowRollAdjustmentShowsWhileReducingLowRollsAndTracksItsEdits()
    {
        var page = Render<General>();
        // The adjustment field is rendered only once the reduce-low-rolls switch is on.
        Assert.DoesNotContain("Low roll adjustment", page.Markup);

        page.FindAll(".lotsofloot-option-boolean")
            .Single(option => option.TextContent.Contains("Reduce low loose loot rolls"))
            .QuerySelector("input")!.Change(true);
        // The first number input is the newly shown adjustment field, as the stored 0.3 below
        // confirms.
        page.Find(".lotsofloot-option-number input").Change("0.3");

        Assert.Equal(0.3, ConfigService.EditablePresetHolder.presetConfig.General.ReduceLowLooseLootRollsAmount);
        Assert.Equal(["General.ReduceLowLooseLootRolls", "General.ReduceLowLooseLootRollsAmount"],
            ConfigService.EditablePresetHolder.GetPendingChanges().Select(change => change.Key).Order());
    }

    [Fact]
    public void ReloadDiscardsTheEditsFromTheFile()
    {
        var page = Render<General>();
        SwitchLootOverlayOn(page);

        Button(page, "Reload").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".lotsofloot-actions .mud-chip")));
        Assert.False(ConfigService.EditablePresetHolder.presetConfig.General.AllowLootOverlay);
        Assert.Contains("Disabled", page.FindAll(".lotsofloot-option-boolean")[0].TextContent);
    }

    [Fact]
    public async Task DrawerRevertsAChangeMadeOnAnotherPage()
    {
        var loot = Render<Loot>();
        // Editing the first multiplier stores the value under the "bigmap" key, while the pending
        // change key names Customs.
        loot.FindAll(".lotsofloot-option-number input")[0].Change("9");
        Assert.Contains("1 changed", loot.Find(".lotsofloot-panel-title").TextContent);
        Assert.Equal(9, ConfigService.EditablePresetHolder.presetConfig.LooseLootMultiplier["bigmap"]);
        // Disposing the Loot page leaves only the holder to carry the edit over to the General
        // page. A new MudPopoverProvider is rendered for the next page's popovers.
        await DisposeComponentsAsync();
        Render<MudPopoverProvider>();

        var general = Render<General>();
        // The unsaved chip opens the drawer, where each pending change has its own revert button.
        general.Find(".lotsofloot-actions .mud-chip").Click();
        var row = general.Find(".lotsofloot-drawer-open li");
        Assert.Contains("Loot.Locations.CustomsLooseLootMultiplier", row.TextContent);
        row.QuerySelector("button")!.Click();

        general.WaitForAssertion(() => Assert.Contains("Nothing to save", general.Find(".lotsofloot-drawer").TextContent));
        // Reverting puts back the value held before the edit, 7.5.
        Assert.Equal(7.5, ConfigService.EditablePresetHolder.presetConfig.LooseLootMultiplier["bigmap"]);
        general.Find(".lotsofloot-drawer-scrim").Click();
        Assert.Empty(general.FindAll(".lotsofloot-drawer-open"));
    }

    [Fact]
    public void HolderKeepsOneEntryPerKeyAndCountsByPrefix()
    {
        // The holder wraps the loaded config, yet writing to its presetConfig must leave
        // ConfigService's own config untouched.
        var holder = new EditablePresetHolder(ConfigService.LotsofLootPresetConfig);
        var updates = 0;
        holder.PendingChangesUpdated += () => updates++;

        holder.AddPendingChange("Loot.Locations.CustomsLimit", "Old label", () => Task.CompletedTask);
        // Adding the same key again replaces the entry, so the newer label wins.
        holder.AddPendingChange("Loot.Locations.CustomsLimit", "Loot generator limit", () => Task.CompletedTask);
        holder.AddPendingChange("Loot.MarkedRoom.ItemGroups", "Marked room item groups", () => Task.CompletedTask);
        holder.RemovePendingChange("Loot.MarkedRoom.ItemGroups");
        holder.presetConfig.Limits["bigmap"] = 1000;

        Assert.Equal("Loot generator limit", Assert.Single(holder.GetPendingChanges()).Label);
        Assert.Equal(1, holder.CountPendingChanges("Loot.Locations."));
        Assert.Equal(0, holder.CountPendingChanges("Loot.MarkedRoom."));
        // The three adds and one remove give four notifications in total.
        Assert.Equal(4, updates);
        Assert.Equal(10000, ConfigService.LotsofLootPresetConfig.Limits["bigmap"]);
    }
}
