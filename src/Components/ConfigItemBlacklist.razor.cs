/*
 * Renders and edits a map from container item ids to the item ids blocked in them. The layout is a
 * MudBlazor grid of three rows: a summary header, one editable group per container plus an
 * add-container row, and Undo All / Reset to Default buttons. Edits change the Value dictionary
 * and its lists in place. NotifyChange then passes Value to ValueChanged and records or clears a
 * pending change under Key on the config service's editable preset holder. Text typed into each
 * container's add-item box is kept in pendingItems until it is added or its container is removed
 * or rekeyed. The holder-changed subscription made in OnInitialized is undone in Dispose, and each
 * such event triggers a rerender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Web.Components;

/// <summary>
///     One editable dictionary of container item id -> blacklisted item ids.
/// </summary>
public class ConfigItemBlacklist : ComponentBase, IDisposable
{
    [Parameter]
    public required string Key { get; set; }

    [Parameter]
    public required string Label { get; set; }

    [Parameter]
    public string? Tooltip { get; set; }

    [Parameter]
    public string? WarningText { get; set; }

    [Parameter]
    public required Dictionary<MongoId, List<MongoId>> Value { get; set; }

    [Parameter]
    public EventCallback<Dictionary<MongoId, List<MongoId>>> ValueChanged { get; set; }

    [Parameter]
    public required Dictionary<MongoId, List<MongoId>> OriginalValue { get; set; }

    [Parameter]
    public required Dictionary<MongoId, List<MongoId>> DefaultValue { get; set; }

    [CascadingParameter(Name = "SettingsFilterText")]
    private string? FilterText { get; set; }

    [Inject]
    private LocaleCacheService localeCacheService { get; set; } = null!;

    [Inject]
    private ConfigService configService { get; set; } = null!;

    /// <summary>
    /// SettingsFilter decides this from the label, key and tooltip. When it is false,
    /// BuildRenderTree emits nothing and the whole setting disappears from the page.
    /// </summary>
    private bool MatchesFilter => SettingsFilter.Matches(
        FilterText, this.Label, this.Key, this.Tooltip);

    /// <summary>
    /// Text of the add-container autocomplete. It only becomes a key once it parses as an id not
    /// already in Value, and AddContainer resets it to empty.
    /// </summary>
    private string newKey = string.Empty;

    /// <summary>
    /// Text typed into each container's add-item box, keyed by container id. An entry is removed
    /// when its container is removed or rekeyed, and is set to empty after a successful add.
    /// </summary>
    private readonly Dictionary<MongoId, string> pendingItems = new();

    /// <summary>
    /// True only for a valid id that is not already a container. An id already present gives false,
    /// which disables the Add button and blanks the id preview.
    /// </summary>
    private bool IsValidNewKey => MongoId.IsValidMongoId(newKey)
                                  && !Value.ContainsKey(new MongoId(newKey));

    protected override void OnInitialized()
    {
        // Rerenders whenever the preset holder changes elsewhere.
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        // Mirrors the subscription in OnInitialized. Without it, the service would keep calling
        // into this component after it leaves the page.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // The event may be raised off the renderer's dispatcher, so StateHasChanged is queued
        // through InvokeAsync rather than called directly.
        InvokeAsync(StateHasChanged);
    }

    private string GetPendingItem(MongoId container)
    {
        // A container with no typed text yet reads as empty, which fails the id check in
        // CanAddBlacklistedItem.
        return pendingItems.GetValueOrDefault(container, string.Empty);
    }

    private bool CanAddBlacklistedItem(MongoId container)
    {
        // Requires container to be a key of Value, since Value[container] throws otherwise.
        // Callers pass keys taken from the current Value.
        var pending = GetPendingItem(container);
        // Allows the add only for a valid id not already in that container's list, so adds made
        // here never put a duplicate into a list.
        return MongoId.IsValidMongoId(pending)
               && !Value[container].Contains(new MongoId(pending));
    }

    private bool IsItemChanged(MongoId key)
    {
        // A container counts as changed when it is absent from OriginalValue (newly added or
        // rekeyed) or when its list differs regardless of order. For example, original [A,B] and
        // current [B,A] count as unchanged.
        return !OriginalValue.TryGetValue(key, out var baseline)
               || !ListsEqual(Value[key], baseline);
    }

    // ---------------------------------------------------------------------
    // Rendering
    // ---------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the filter rejects this setting, nothing at all is rendered. The sequence numbers
        // below are fixed per source position so frames can be matched between renders, and each
        // row uses its own range: 0-2, 30-32 and 139-142.
        if (!MatchesFilter)
        {
            return;
        }

        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        // Each row is a full-width grid item whose content comes from a separate render method
        // that continues the sequence numbering.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(30);
        builder.AddComponentParameter(31, "xs", 12);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)RenderContainers);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(139);
        builder.AddComponentParameter(140, "xs", 12);
        builder.AddComponentParameter(141, "Class", "d-flex justify-end gap-2");
        builder.AddAttribute(142, "ChildContent", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "lotsofloot-collection-header");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "lotsofloot-option-title-row");
        // The warning marker is only added when WarningText has content.
        if (!string.IsNullOrEmpty(WarningText))
        {
            builder.OpenComponent<ConfigWarning>(7);
            builder.AddComponentParameter(8, "Text", WarningText);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.h6);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(title => title.AddContent(12, Label)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(13, "\n            ");
        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.body2);
        builder.AddComponentParameter(16, "Class", "lotsofloot-option-description");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(description => description.AddContent(18, Tooltip)));
        builder.CloseComponent();

        builder.AddMarkupContent(19, "\n            ");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "lotsofloot-collection-summary");
        builder.AddMarkupContent(22, "<span class=\"lotsofloot-kind lotsofloot-kind-object\">Object</span>\n                ");
        builder.OpenElement(23, "span");
        // With two containers blocking 3 and 1 items, this reads "2 containers, 4 blacklisted".
        // Exactly one container drops the plural s.
        builder.AddContent(24, Value.Count);
        builder.AddContent(25, " container");
        builder.AddContent(26, Value.Count == 1 ? string.Empty : "s");
        builder.AddContent(27, ", ");
        builder.AddContent(28, Value.Sum(entry => entry.Value.Count));
        builder.AddContent(29, " blacklisted");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderContainers(RenderTreeBuilder builder)
    {
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "lotsofloot-dict");

        // One group is rendered per container, iterated directly over Value. currentKey and
        // blacklist are captured by the lambdas below, so each callback acts on the group it was
        // rendered for.
        foreach (var (currentKey, blacklist) in Value)
        {
            builder.OpenElement(35, "div");
            // Groups that differ from OriginalValue get an extra class so they can be styled as
            // changed.
            builder.AddAttribute(36, "class", IsItemChanged(currentKey)
                ? "lotsofloot-blacklist-group lotsofloot-blacklist-group-changed"
                : "lotsofloot-blacklist-group");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "lotsofloot-blacklist-head");

            builder.OpenComponent<MudAutocomplete<string>>(39);
            // The box holds the raw id as its value while ToStringFunc shows the cached locale
            // name. A typed change goes to OnKeyChanged, which ignores text that is not a valid,
            // unused id.
            builder.AddComponentParameter(40, "Value", (string)currentKey);
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(
                this, newKeyValue => OnKeyChanged(currentKey, newKeyValue)));
            builder.AddComponentParameter(42, "SearchFunc",
                new Func<string, CancellationToken, Task<IEnumerable<string>>>(
                    (value, cts) => SearchLocaleKeys(value, cts, null)));
            builder.AddComponentParameter(43, "ToStringFunc", new Func<string, string>(id => localeCacheService.FetchLocale(id)));
            builder.AddComponentParameter(44, "Variant", Variant.Outlined);
            builder.AddComponentParameter(45, "Margin", Margin.Dense);
            builder.AddComponentParameter(46, "MinCharacters", 1);
            builder.AddComponentParameter(47, "DebounceInterval", 300);
            builder.AddComponentParameter(48, "ResetValueOnEmptyText", false);
            builder.AddComponentParameter(49, "CoerceValue", true);
            builder.AddComponentParameter(50, "Strict", false);
            builder.AddComponentParameter(51, "CoerceText", false);
            builder.CloseComponent();

            builder.AddMarkupContent(52, "\n                        ");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "lotsofloot-dict-id");
            builder.AddAttribute(55, "title", currentKey.ToString());
            builder.AddContent(56, currentKey.ToString());
            builder.CloseElement();

            builder.AddMarkupContent(57, "\n                        ");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "lotsofloot-blacklist-count");
            builder.AddContent(60, blacklist.Count);
            builder.AddContent(61, " blocked");
            builder.CloseElement();

            builder.AddMarkupContent(62, "\n                        ");
            builder.OpenComponent<MudIconButton>(63);
            builder.AddComponentParameter(64, "Icon", Icons.Material.Filled.Delete);
            builder.AddComponentParameter(65, "Color", Color.Error);
            builder.AddComponentParameter(66, "Size", Size.Small);
            builder.AddComponentParameter(67, "Title", "Remove container");
            builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(
                this, () => RemoveContainer(currentKey)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(69, "\n\n                    ");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "lotsofloot-blacklist-items");
            if (blacklist.Count == 0)
            {
                builder.AddMarkupContent(72, "<span class=\"lotsofloot-blacklist-empty\">Nothing blacklisted yet.</span>");
            }
            else
            {
                // Each chip's Text is the item id string and its content is the locale name.
                // OnClose hands that Text back to RemoveBlacklistedItem, which parses it as an id.
                builder.OpenComponent<MudChipSet<string>>(73);
                builder.AddComponentParameter(74, "AllClosable", true);
                builder.AddComponentParameter(75, "OnClose", EventCallback.Factory.Create<MudChip<string>>(
                    this, chip => RemoveBlacklistedItem(currentKey, chip.Text)));
                builder.AddAttribute(76, "ChildContent", (RenderFragment)(chips =>
                {
                    foreach (var itemId in blacklist)
                    {
                        chips.OpenComponent<MudChip<string>>(77);
                        chips.AddComponentParameter(78, "Size", Size.Small);
                        chips.AddComponentParameter(79, "Color", Color.Warning);
                        chips.AddComponentParameter(80, "Variant", Variant.Outlined);
                        chips.AddComponentParameter(81, "Text", itemId.ToString());
                        chips.AddAttribute(82, "ChildContent", (RenderFragment)(chip =>
                            chip.AddContent(83, localeCacheService.FetchLocale(itemId))));
                        chips.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "lotsofloot-blacklist-add");

            builder.OpenComponent<MudAutocomplete<string>>(86);
            builder.AddComponentParameter(87, "Placeholder", "Blacklist an item...");
            // Value and ValueChanged round-trip through pendingItems, so each container's typed
            // text survives rerenders.
            builder.AddComponentParameter(88, "Value", GetPendingItem(currentKey));
            builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(
                this, value => { pendingItems[currentKey] = value; }));
            builder.AddComponentParameter(90, "SearchFunc",
                new Func<string, CancellationToken, Task<IEnumerable<string>>>(
                    (value, cts) => SearchLocaleKeys(value, cts, currentKey)));
            builder.AddComponentParameter(91, "ToStringFunc", new Func<string, string>(id => localeCacheService.FetchLocale(id)));
            builder.AddComponentParameter(92, "Variant", Variant.Outlined);
            builder.AddComponentParameter(93, "Margin", Margin.Dense);
            builder.AddComponentParameter(94, "MinCharacters", 1);
            builder.AddComponentParameter(95, "DebounceInterval", 300);
            builder.AddComponentParameter(96, "ResetValueOnEmptyText", false);
            builder.AddComponentParameter(97, "CoerceValue", true);
            builder.AddComponentParameter(98, "Strict", false);
            builder.AddComponentParameter(99, "CoerceText", false);
            builder.CloseComponent();

            builder.AddMarkupContent(100, "\n                            ");
            builder.OpenComponent<MudIconButton>(101);
            builder.AddComponentParameter(102, "Icon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(103, "Color", Color.Warning);
            builder.AddComponentParameter(104, "Size", Size.Small);
            builder.AddComponentParameter(105, "Title", "Add to blacklist");
            builder.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(
                this, () => AddBlacklistedItem(currentKey)));
            // Enabled by the same check that AddBlacklistedItem repeats before changing the list.
            builder.AddComponentParameter(107, "Disabled", !CanAddBlacklistedItem(currentKey));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Trailing row for adding a new container, driven by newKey and IsValidNewKey rather than
        // by any entry of Value.
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "lotsofloot-blacklist-head lotsofloot-blacklist-new");

        builder.OpenComponent<MudAutocomplete<string>>(110);
        builder.AddComponentParameter(111, "Placeholder", "Add a container...");
        builder.AddComponentParameter(112, "Value", newKey);
        builder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(
            this, value => { newKey = value; }));
        builder.AddComponentParameter(114, "SearchFunc",
            new Func<string, CancellationToken, Task<IEnumerable<string>>>(
                (value, cts) => SearchLocaleKeys(value, cts, null)));
        builder.AddComponentParameter(115, "ToStringFunc", new Func<string, string>(id => localeCacheService.FetchLocale(id)));
        builder.AddComponentParameter(116, "Variant", Variant.Outlined);
        builder.AddComponentParameter(117, "Margin", Margin.Dense);
        builder.AddComponentParameter(118, "MinCharacters", 1);
        builder.AddComponentParameter(119, "DebounceInterval", 300);
        builder.AddComponentParameter(120, "ResetValueOnEmptyText", false);
        builder.AddComponentParameter(121, "CoerceValue", true);
        builder.AddComponentParameter(122, "Strict", false);
        builder.AddComponentParameter(123, "CoerceText", false);
        builder.CloseComponent();

        builder.AddMarkupContent(124, "\n                ");
        builder.OpenElement(125, "span");
        builder.AddAttribute(126, "class", "lotsofloot-dict-id");
        // The id preview shows newKey only once it would be accepted as a new container.
        builder.AddContent(127, IsValidNewKey ? newKey : string.Empty);
        builder.CloseElement();

        builder.AddMarkupContent(128, "\n                ");
        builder.OpenComponent<MudButton>(129);
        builder.AddComponentParameter(130, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddContainer));
        builder.AddComponentParameter(131, "Variant", Variant.Filled);
        builder.AddComponentParameter(132, "Color", Color.Warning);
        builder.AddComponentParameter(133, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(134, "Size", Size.Small);
        builder.AddComponentParameter(135, "Disabled", !IsValidNewKey);
        builder.AddAttribute(136, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(137, "\n                    Add\n                ")));
        builder.CloseComponent();

        builder.AddMarkupContent(138, "\n                <span></span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // Undo All appears only while Value differs from OriginalValue, and Reset to Default only
        // while it differs from DefaultValue. Both comparisons ignore list order.
        if (!DictionariesEqual(Value, OriginalValue))
        {
            builder.OpenComponent<MudButton>(143);
            builder.AddComponentParameter(144, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
            builder.AddComponentParameter(145, "Variant", Variant.Outlined);
            builder.AddComponentParameter(146, "Color", Color.Secondary);
            builder.AddComponentParameter(147, "StartIcon", Icons.Material.Filled.Undo);
            builder.AddAttribute(148, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(149, "\n                Undo All\n            ")));
            builder.CloseComponent();
        }

        if (!DictionariesEqual(Value, DefaultValue))
        {
            builder.OpenComponent<MudButton>(150);
            builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDefault));
            builder.AddComponentParameter(152, "Variant", Variant.Outlined);
            builder.AddComponentParameter(153, "Color", Color.Secondary);
            builder.AddComponentParameter(154, "StartIcon", Icons.Material.Filled.RestartAlt);
            builder.AddAttribute(155, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(156, "\n                Reset to Default\n            ")));
            builder.CloseComponent();
        }
    }

    // ---------------------------------------------------------------------
    // Value mutations
    // ---------------------------------------------------------------------

    private async Task OnKeyChanged(MongoId oldKey, string newKeyValue)
    {
        // Rekeys only to a valid id. Invalid text coming from the autocomplete leaves the group
        // untouched.
        if (!MongoId.IsValidMongoId(newKeyValue))
        {
            return;
        }

        var newKeyId = new MongoId(newKeyValue);
        if (Value.ContainsKey(newKeyId))
        {
            // Can't rekey onto an existing group
            return;
        }

        // The same list object moves to the new key, so its items are kept. The pending add-item
        // text for the old key is discarded.
        var blacklist = Value[oldKey];
        Value.Remove(oldKey);
        Value[newKeyId] = blacklist;
        pendingItems.Remove(oldKey);
        await NotifyChange();
    }

    private async Task AddContainer()
    {
        if (!IsValidNewKey)
        {
            return;
        }

        // A new container starts with an empty list. newKey is cleared so the add row is blank
        // after the rerender.
        Value[new MongoId(newKey)] = new List<MongoId>();
        newKey = string.Empty;
        await NotifyChange();
    }

    private async Task RemoveContainer(MongoId key)
    {
        Value.Remove(key);
        // Drops that container's typed add-item text along with the container itself.
        pendingItems.Remove(key);
        await NotifyChange();
    }

    private async Task AddBlacklistedItem(MongoId container)
    {
        if (!CanAddBlacklistedItem(container))
        {
            return;
        }

        // Re-reads the pending text after the check, adds it as an id, and clears that container's
        // box.
        Value[container].Add(new MongoId(GetPendingItem(container)));
        pendingItems[container] = string.Empty;
        await NotifyChange();
    }

    private async Task RemoveBlacklistedItem(MongoId container, string? itemId)
    {
        // chip.Text may be null or may not parse as an id. Either case returns without a change.
        if (itemId is null || !MongoId.IsValidMongoId(itemId))
        {
            return;
        }

        // Removes the first matching entry. The container stays even if its list becomes empty.
        Value[container].Remove(new MongoId(itemId));
        await NotifyChange();
    }

    private async Task Undo()
    {
        // Assigns a deep copy so later in-place edits to Value's lists don't reach OriginalValue.
        // pendingItems is left as it is.
        Value = Clone(OriginalValue);
        await NotifyChange();
    }

    private async Task SetDefault()
    {
        // Also a deep copy, so DefaultValue's lists are never edited through Value.
        Value = Clone(DefaultValue);
        await NotifyChange();
    }

    private async Task NotifyChange()
    {
        // Without an editable preset holder nothing is reported. In-place edits already made to
        // Value stay, but ValueChanged is not invoked and no pending change is recorded.
        if (configService.EditablePresetHolder is null)
        {
            return;
        }

        if (ValueChanged.HasDelegate)
        {
            // The parent receives the same dictionary instance that was edited, or the new clone
            // after Undo or SetDefault.
            await ValueChanged.InvokeAsync(Value);
        }

        // Returning to the original state clears the pending change for Key; any other state
        // registers it with Undo as the revert action. For example, adding and then removing the
        // same item leaves no pending change.
        if (DictionariesEqual(Value, OriginalValue))
        {
            configService.EditablePresetHolder.RemovePendingChange(Key);
        }
        else
        {
            configService.EditablePresetHolder.AddPendingChange(Key, Label, Undo);
        }
    }

    private static Dictionary<MongoId, List<MongoId>> Clone(
        Dictionary<MongoId, List<MongoId>> source)
    {
        // Copies the dictionary and each list, so mutating the result's lists leaves source
        // untouched.
        return source.ToDictionary(
            kvp => kvp.Key, kvp => new List<MongoId>(kvp.Value));
    }

    private static bool ListsEqual(List<MongoId> first, List<MongoId> second)
    {
        // Order-insensitive: counts must match and no element of first may be missing from second.
        // For example, [A,B] and [B,A] are equal, while [A,B] and [A,C] are not.
        return first.Count == second.Count
               && !first.Except(second).Any();
    }

    private static bool DictionariesEqual(
        Dictionary<MongoId, List<MongoId>> first, Dictionary<MongoId, List<MongoId>> second)
    {
        // Equal counts, plus every key of first being found in second, means the key sets are
        // identical, so no reverse check is needed.
        if (first.Count != second.Count)
        {
            return false;
        }

        return first.All(kvp => second.TryGetValue(kvp.Key, out var other)
                                && ListsEqual(kvp.Value, other));
    }

    /// <summary>
    ///     Searches the cached locale names, leaving out containers already listed,
    ///     or, for a given container, items it already blacklists.
    /// </summary>
    private async Task<IEnumerable<string>> SearchLocaleKeys(
        string value, CancellationToken cts, MongoId? container)
    {
        // Blank or whitespace input returns no suggestions without touching the cache.
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<string>();
        }

        // Because the delay is awaited with the token, a search cancelled during it ends with a
        // cancellation exception instead of scanning the cache.
        await Task.Delay(5, cts);

        // With no container, existing container ids are excluded. With one, that container's
        // current items are excluded, and Value must hold that container.
        var exclude = container is null
            ? Value.Keys.ToHashSet()
            : Value[container.Value].ToHashSet();

        // Keeps keys whose cached locale name contains the typed text, ignoring case. For example,
        // typing "key" finds any key whose name contains "Key". The result is materialised with
        // ToList before it is returned.
        return localeCacheService.FetchCacheKeys()
            .Where(key => localeCacheService.FetchLocale(key)
                .Contains(value, StringComparison.InvariantCultureIgnoreCase))
            .Where(key => !exclude.Contains(key))
            .Select(key => key.ToString())
            .ToList();
    }
}
