/*
 * Tests preset switching, preset creation and the settings stored in config.json, all against the
 * mod files on disk through ModFile and ReadModFile. Presets are loaded either through the Presets
 * page or by calling ConfigService.LoadPresetConfig directly. The new-preset dialog is driven by
 * typing and key presses. The randomize and debug switches must write config.json immediately
 * instead of becoming pending preset changes.
 */
using System.Text.Json.Nodes;
using LotsofLoot.Web.Pages.Settings;
using MudBlazor;

namespace LotsofLoot.Tests;

public class PresetsTests : EditorContext
{
    /// <summary>
    /// Parsed again on every access, so each assertion sees the file as it was last written.
    /// </summary>
    private JsonNode ConfigFile => JsonNode.Parse(ReadModFile("config.json"))!;

    private static void Click(IRenderedComponent<Presets> page, string text) =>
        page.FindAll("button").Single(button => button.TextContent.Trim() == text).Click();

    [Fact]
    public async Task LoadSwitchesToTheChosenPreset()
    {
        var other = JsonNode.Parse(ReadModFile("Presets/default.json"))!;
        other["general"]!["allowLootOverlay"] = true;
        // A copy of the default preset that differs only in allowLootOverlay, so loading it shows
        // up in the editable config.
        File.WriteAllText(ModFile("Presets/other.json"), other.ToJsonString());
        var page = Render<Presets>();

        // Raises ValueChanged to choose "other", as picking it from the select's list would.
        await page.InvokeAsync(() => page.FindComponent<MudSelect<string>>().Instance.ValueChanged.InvokeAsync("other"));
        Click(page, "Load Preset");

        page.WaitForAssertion(() => Assert.Equal("other", ConfigService.CurrentlyLoadedPreset));
        Assert.True(ConfigService.EditablePresetHolder.presetConfig.General.AllowLootOverlay);
        Assert.Equal("other", ConfigFile["presetName"]!.GetValue<string>());
    }

    [Fact]
    public async Task LoadOfAnUnreadablePresetFailsAndKeepsTheCurrentOne()
    {
        File.WriteAllText(ModFile("Presets/broken.json"), "{ not json");

        // Both malformed JSON and a file that does not exist make loading return false, leaving
        // the current preset and config.json as they were.
        Assert.False(await ConfigService.LoadPresetConfig("broken"));
        Assert.False(await ConfigService.LoadPresetConfig("missing"));
        Assert.Equal("default", ConfigService.CurrentlyLoadedPreset);
        Assert.Equal("default", ConfigFile["presetName"]!.GetValue<string>());
    }

    [Fact]
    public void NewPresetDialogRefusesBadNamesThenCreatesAndSwitches()
    {
        var page = Render<Presets>();
        // An unsaved edit made before copying; the new preset file must contain it.
        ConfigService.EditablePresetHolder.presetConfig.Limits["bigmap"] = 4000;
        Click(page, "Copy to new preset");

        // Each bad name must show its message and disable the dialog's last button. Dots are
        // refused like slashes, 49 characters is over the limit, and the existing-name check
        // ignores case.
        foreach (var (name, error) in new[]
                 {
                     ("a/b", "Letters, numbers, spaces, dashes and underscores only"),
                     (new string('a', 49), "Keep the name under 48 characters"),
                     ("a.b", "Letters, numbers, spaces, dashes and underscores only"),
                     ("DEFAULT", "A preset called 'DEFAULT' already exists")
                 })
        {
            page.Find(".lotsofloot-modal input").Input(name);
            Assert.Contains(error, page.Find(".lotsofloot-modal").TextContent);
            Assert.True(page.FindAll(".lotsofloot-modal button").Last().HasAttribute("disabled"));
        }

        page.Find(".lotsofloot-modal input").Input("Hardcore run");
        // Enter submits the dialog, as its confirm button would.
        page.Find(".lotsofloot-modal input").KeyDown("Enter");

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".lotsofloot-modal")));
        Assert.Equal("Hardcore run", ConfigService.CurrentlyLoadedPreset);
        Assert.Equal(4000, JsonNode.Parse(ReadModFile("Presets/Hardcore run.json"))!["limits"]!["bigmap"]!.GetValue<int>());
        // GetPresets now lists the new file alongside default.
        Assert.Equal(["default", "Hardcore run"], ConfigService.GetPresets());
    }

    [Fact]
    public void EscapeClosesTheNewPresetDialog()
    {
        var page = Render<Presets>();
        Click(page, "Copy to new preset");

        page.Find(".lotsofloot-modal input").KeyDown("Escape");

        Assert.Empty(page.FindAll(".lotsofloot-modal"));
    }

    [Fact]
    public void RandomizeSwitchAndCheckboxesWriteConfigJsonAtOnce()
    {
        var page = Render<Presets>();

        page.Find(".mud-switch input").Change(true);
        page.WaitForAssertion(() => Assert.True(ConfigFile["randomizePresets"]!.GetValue<bool>()));
        // Switching randomizing on adds the current preset to the list.
        Assert.Equal(["default"], ConfigFile["randomizedPresets"]!.AsArray().Select(name => name!.GetValue<string>()));

        // Unticking the preset's checkbox empties the list on disk at once.
        page.Find(".lotsofloot-randomize-list input").Change(false);
        page.WaitForAssertion(() => Assert.Empty(ConfigFile["randomizedPresets"]!.AsArray()));
    }

    [Fact]
    public void DebugSwitchWritesConfigJsonAtOnce()
    {
        var page = Render<General>();

        // The debug switch is the last switch on the General page.
        page.FindAll("label.mud-switch input").Last().Change(true);

        page.WaitForAssertion(() => Assert.True(ConfigFile["isDebugEnabled"]!.GetValue<bool>()));
        Assert.Empty(ConfigService.EditablePresetHolder.GetPendingChanges());
    }
}
