/*
 * Exercises the item, group and container pickers of the settings editors together with
 * LocaleCacheService, which maps ids to display names. Each test renders a page and finds a
 * MudAutocomplete by its placeholder. It calls the autocomplete's SearchFunc or ValueChanged
 * directly and presses the editor's Add button. It then checks both the editable preset config and
 * the rendered rows.
 */
using LotsofLoot.Services;
using LotsofLoot.Web.Components;
using LotsofLoot.Web.Pages.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Tests;

public class ItemNamesTests : EditorContext
{
    private LocaleCacheService Names => Services.GetRequiredService<LocaleCacheService>();

    /// <summary>
    /// Single throws if no autocomplete, or more than one, carries the placeholder, so a renamed or
    /// duplicated placeholder fails the test at once.
    /// </summary>
    private static IRenderedComponent<MudAutocomplete<string>> Autocomplete(IRenderedComponent<IComponent> editor, string placeholder) =>
        editor.FindComponents<MudAutocomplete<string>>().Single(autocomplete => autocomplete.Instance.Placeholder == placeholder);

    /// <summary>
    /// Runs the component's search delegate on its dispatcher and copies the results into a list;
    /// the null-forgiving operators assume the editor sets SearchFunc.
    /// </summary>
    private static async Task<List<string>> Search(IRenderedComponent<MudAutocomplete<string>> autocomplete, string text) =>
        (await autocomplete.InvokeAsync(() => autocomplete.Instance.SearchFunc!(text, CancellationToken.None)!))!.ToList();

    /// <summary>
    /// Raising ValueChanged runs the editor's selection handling, as choosing a suggestion would.
    /// </summary>
    private static Task Pick(IRenderedComponent<MudAutocomplete<string>> autocomplete, string value) =>
        autocomplete.InvokeAsync(() => autocomplete.Instance.ValueChanged.InvokeAsync(value));

    private static void ClickAdd(IRenderedComponent<IComponent> editor) =>
        editor.FindAll("button").Single(button => button.TextContent.Trim() == "Add").Click();

    [Fact]
    public async Task ItemDictionaryAddsAnItemFoundByName()
    {
        var pool = Render<Pools>().FindComponents<ConfigMongoIdDictionary>()[0];
        var add = Autocomplete(pool, "Add a item...");

        var found = await Search(add, "CASE");
        Assert.Contains("Item case", found.Select(Names.FetchLocale));
        // Search ignores case: "CASE" must find "Item case", and every returned id's name must
        // contain the text in some casing.
        Assert.All(found, id => Assert.Contains("case", Names.FetchLocale(id), StringComparison.OrdinalIgnoreCase));

        await Pick(add, "hello");
        // Text that is not a usable id leaves Add disabled.
        Assert.True(pool.FindAll("button").Single(button => button.TextContent.Trim() == "Add").HasAttribute("disabled"));

        await Pick(add, "59fb042886f7746c5005a7b2");
        ClickAdd(pool);

        Assert.Contains(new MongoId("59fb042886f7746c5005a7b2"), ConfigService.EditablePresetHolder.presetConfig.ChangeRelativeProbabilityInPool.Keys);
        Assert.Contains("59fb042886f7746c5005a7b2", pool.Find(".lotsofloot-dict-body").TextContent);
        // Once added, the id is no longer suggested, even though its name still matches.
        Assert.DoesNotContain("59fb042886f7746c5005a7b2", await Search(add, "item case"));
    }

    [Fact]
    public async Task GroupDictionaryOffersGroupNames()
    {
        var groups = Render<Loot>().FindComponents<ConfigMongoIdDictionary>()[1];

        var found = await Search(Autocomplete(groups, "Add a group..."), "key");

        // The results are sorted before comparing, so the order the search returns them in does
        // not matter.
        Assert.Equal(["Key", "Keycard"], found.Select(Names.FetchItemGroupLocale).Order());
    }

    [Fact]
    public async Task SpawnLimitEditorAddsAContainerWithItsLimits()
    {
        var limits = Render<Loot>().FindComponent<ConfigSpawnLimitDictionary>();
        var add = Autocomplete(limits, "Add a container...");

        Assert.Empty(await Search(add, "wallet"));
        await Pick(add, "59fb023c86f7746d0d4b423c");
        // The second input of the new-entry row takes the Keys limit; Keycards is left empty and
        // must stay null.
        limits.FindAll(".lotsofloot-dict-row-new input")[1].Change("2");
        ClickAdd(limits);

        var limit = ConfigService.EditablePresetHolder.presetConfig.LootinLooseContainer.SpawnLimits["59fb023c86f7746d0d4b423c"];
        Assert.Equal((2, null), (limit.Keys, limit.Keycards));
        // Adding one container counts as one pending change under the Loot.LooseContainer. prefix.
        Assert.Equal(1, ConfigService.EditablePresetHolder.CountPendingChanges("Loot.LooseContainer."));
    }

    [Fact]
    public async Task BlacklistOffersOnlyItemsTheContainerDoesNotBlockYet()
    {
        var blacklist = Render<Loot>().FindComponent<ConfigItemBlacklist>();
        var add = blacklist.FindComponents<MudAutocomplete<string>>().First(autocomplete => autocomplete.Instance.Placeholder == "Blacklist an item...");

        var found = await Search(add, "keycard");
        // Items this container already blacklists are left out of the matches, while other
        // matching items are still offered.
        Assert.DoesNotContain("Keycard with a blue marking", found.Select(Names.FetchLocale));
        Assert.Contains("Keycard holder case", found.Select(Names.FetchLocale));

        await Pick(add, "619cbf9e0a7c3a1a2731940a");
        blacklist.Find(".lotsofloot-blacklist-group button[title='Add to blacklist']").Click();

        // Picking an item and clicking Add marks exactly one blacklist group as changed.
        blacklist.WaitForAssertion(() => Assert.Single(blacklist.FindAll(".lotsofloot-blacklist-group-changed")));
        Assert.Contains(new MongoId("619cbf9e0a7c3a1a2731940a"), ConfigService.EditablePresetHolder.presetConfig.LootinLooseContainer.Blacklist["590c60fc86f77412b13fddcf"]);
    }

    [Fact]
    public void UnknownIdsAndTextComeBackUnchanged()
    {
        Assert.Equal("Item case", Names.FetchLocale("59fb042886f7746c5005a7b2"));
        Assert.Equal("Keycard", Names.FetchItemGroupLocale("5c164d2286f774194c5e69fa"));
        // A lookup that finds no name returns its input unchanged. This includes a group id passed
        // to the item lookup and an item id passed to the group lookup.
        Assert.Equal("000000000000000000000000", Names.FetchLocale("000000000000000000000000"));
        Assert.Equal("item case", Names.FetchLocale("item case"));
        Assert.Equal("5c164d2286f774194c5e69fa", Names.FetchLocale("5c164d2286f774194c5e69fa"));
        Assert.Equal("59fb042886f7746c5005a7b2", Names.FetchItemGroupLocale("59fb042886f7746c5005a7b2"));
    }
}
