/*
 * Renders an editable table of per-container Keys/Keycards limits and reports every edit to the
 * parent and to the config service's pending-change list. Row edits (key rename, limit change,
 * add, remove) change the `Value` dictionary in place. `Undo` and `SetDefault` instead replace
 * `Value` with a fresh copy. Every path then goes through `NotifyChange`. Comparisons with
 * `OriginalValue` drive three things: row highlighting, whether Undo All is shown, and whether a
 * pending change is registered. The component subscribes to the holder-changed event in
 * `OnInitialized` and must unsubscribe in `Dispose`.
 */
using LotsofLoot.Models.Preset;
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Web.Components;

/// <summary>
/// A dictionary editor for a per-container MongoId -> { Keys, Keycards } spawn limit. Each row has a
/// locale-searchable key field, two numeric limits and a remove button; changed rows are highlighted,
/// and the whole dictionary can be reverted to the last saved value (Undo All) or reset to default.
/// </summary>
public class ConfigSpawnLimitDictionary : ComponentBase, IDisposable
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
    public required Dictionary<MongoId, LootInLooseContainerSpawnLimit> Value { get; set; }

    [Parameter]
    public EventCallback<Dictionary<MongoId, LootInLooseContainerSpawnLimit>> ValueChanged { get; set; }

    [Parameter]
    public required Dictionary<MongoId, LootInLooseContainerSpawnLimit> OriginalValue { get; set; }

    [Parameter]
    public required Dictionary<MongoId, LootInLooseContainerSpawnLimit> DefaultValue { get; set; }

    [CascadingParameter(Name = "SettingsFilterText")]
    private string? FilterText { get; set; }

    /// <summary>
    /// When this is false, `BuildRenderTree` emits nothing at all, so the header, table and actions
    /// all disappear together.
    /// </summary>
    private bool MatchesFilter =>
        SettingsFilter.Matches(FilterText, Label, Key, Tooltip);

    /// <summary>
    /// The add row's inputs live only in these fields, not in `Value`, until `AddItem` copies them
    /// in and clears them.
    /// </summary>
    private string newKey = string.Empty;
    private int? newKeys;
    /// <summary>
    /// A null limit is what an empty numeric field produces; it is displayed through the field's
    /// "Any" placeholder.
    /// </summary>
    private int? newKeycards;

    [Inject]
    private LocaleCacheService localeCacheService { get; set; } = null!;

    [Inject]
    private ConfigService configService { get; set; } = null!;

    /// <summary>
    /// Requires both a well-formed id and one not already present. This keeps the dictionary free
    /// of duplicate keys. It gates both the Add button and the id preview in the add row.
    /// </summary>
    private bool IsValidNewKey =>
        MongoId.IsValidMongoId(newKey) && !Value.ContainsKey(new MongoId(newKey));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!MatchesFilter)
        {
            return;
        }

        // Sequence numbers are fixed literals so Blazor's diff can match the three grid items
        // between renders.
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 12);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderTable);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(6);
        builder.AddComponentParameter(7, "xs", 12);
        builder.AddComponentParameter(8, "Class", "d-flex justify-end gap-2");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lotsofloot-collection-header");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "lotsofloot-option-title-row");
        if (!string.IsNullOrEmpty(WarningText))
        {
            builder.OpenComponent<ConfigWarning>(4);
            builder.AddComponentParameter(5, "Text", WarningText);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.h6);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, Label)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.body2);
        builder.AddComponentParameter(11, "Class", "lotsofloot-option-description");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, Tooltip)));
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "lotsofloot-collection-summary");
        builder.AddMarkupContent(15, "<span class=\"lotsofloot-kind lotsofloot-kind-object\">Object</span>\n");
        builder.OpenElement(16, "span");
        builder.AddContent(17, Value.Count);
        builder.AddContent(18, " container");
        builder.AddContent(19, Value.Count == 1 ? string.Empty : "s");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lotsofloot-dict lotsofloot-dict-limits");
        builder.AddMarkupContent(2,
            "<div class=\"lotsofloot-dict-head\"><span>Container</span>\n<span>Id</span>\n<span>Keys</span>\n<span>Keycards</span>\n<span></span></div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "lotsofloot-dict-body");
        // Every row reuses sequences 5–19, so rows are matched to their previous render by
        // position in the dictionary's enumeration order.
        foreach (var (currentKey, limit) in Value)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class",
                IsItemChanged(currentKey) ? "lotsofloot-dict-row lotsofloot-dict-row-changed" : "lotsofloot-dict-row");

            // Each lambda captures this iteration's `currentKey`, so a callback always edits the
            // row it was rendered for.
            RenderKeySearch(builder, 7, null, currentKey,
                EventCallback.Factory.Create<string>(this, newKeyValue => OnKeyChanged(currentKey, newKeyValue)));

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "lotsofloot-dict-id");
            builder.AddAttribute(10, "title", currentKey.ToString());
            builder.AddContent(11, currentKey.ToString());
            builder.CloseElement();

            // Each field passes the other field's current value along, because `OnLimitChanged`
            // rebuilds the whole entry. For example, typing 3 into Keys while Keycards is 1
            // produces `{ Keys = 3, Keycards = 1 }`.
            RenderLimitField(builder, 12, limit.Keys,
                EventCallback.Factory.Create<int?>(this, newVal => OnLimitChanged(currentKey, newVal, limit.Keycards)));
            RenderLimitField(builder, 13, limit.Keycards,
                EventCallback.Factory.Create<int?>(this, newVal => OnLimitChanged(currentKey, limit.Keys, newVal)));

            builder.OpenComponent<MudIconButton>(14);
            builder.AddComponentParameter(15, "Icon", Icons.Material.Filled.Delete);
            builder.AddComponentParameter(16, "Color", Color.Error);
            builder.AddComponentParameter(17, "Size", Size.Small);
            builder.AddComponentParameter(18, "Title", "Remove");
            builder.AddComponentParameter(19, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(currentKey)));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "lotsofloot-dict-row lotsofloot-dict-row-new");

        // Typing here only updates `newKey`; nothing is reported until Add is clicked.
        RenderKeySearch(builder, 22, "Add a container...", newKey,
            EventCallback.Factory.Create<string>(this, value => { newKey = value; }));

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "lotsofloot-dict-id");
        // The id column stays blank until the typed key is a valid, unused id.
        builder.AddContent(25, IsValidNewKey ? newKey : string.Empty);
        builder.CloseElement();

        RenderLimitField(builder, 26, newKeys,
            EventCallback.Factory.Create<int?>(this, value => { newKeys = value; }));
        RenderLimitField(builder, 27, newKeycards,
            EventCallback.Factory.Create<int?>(this, value => { newKeycards = value; }));

        builder.OpenComponent<MudButton>(28);
        builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItem));
        builder.AddComponentParameter(30, "Variant", Variant.Filled);
        builder.AddComponentParameter(31, "Color", Color.Warning);
        builder.AddComponentParameter(32, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(33, "Size", Size.Small);
        // Recomputed on each render, so the button enables as soon as `newKey` becomes a valid
        // unused id.
        builder.AddComponentParameter(34, "Disabled", !IsValidNewKey);
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Add")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderKeySearch(RenderTreeBuilder builder, int sequence, string? placeholder, string value,
        EventCallback<string> valueChanged)
    {
        // The region scopes the inner sequence numbers 0–13, so this helper can be emitted several
        // times within one parent builder without sequence clashes.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudAutocomplete<string>>(0);
        if (placeholder != null)
        {
            builder.AddComponentParameter(1, "Placeholder", placeholder);
        }

        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", valueChanged);
        builder.AddComponentParameter(4, "SearchFunc",
            new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchLocaleKeys));
        // The autocomplete holds the raw id string as its value and shows the localized name for
        // it.
        builder.AddComponentParameter(5, "ToStringFunc", new Func<string, string>(id => localeCacheService.FetchLocale(id)));
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        builder.AddComponentParameter(8, "MinCharacters", 1);
        builder.AddComponentParameter(9, "DebounceInterval", 300);
        builder.AddComponentParameter(10, "ResetValueOnEmptyText", false);
        // Free text can reach `valueChanged`; for existing rows, `OnKeyChanged` drops anything
        // that is not a valid, unused id.
        builder.AddComponentParameter(11, "CoerceValue", true);
        builder.AddComponentParameter(12, "Strict", false);
        builder.AddComponentParameter(13, "CoerceText", false);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderLimitField(RenderTreeBuilder builder, int sequence, int? value,
        EventCallback<int?> valueChanged)
    {
        // The same region scoping as `RenderKeySearch` lets each row call this twice. Clearing the
        // field sends null back through `valueChanged`.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNumericField<int?>>(0);
        builder.AddComponentParameter(1, "Placeholder", "Any");
        builder.AddComponentParameter(2, "Min", 0);
        builder.AddComponentParameter(3, "HideSpinButtons", true);
        builder.AddComponentParameter(4, "Clearable", true);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", valueChanged);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddComponentParameter(8, "Margin", Margin.Dense);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // Undo All is shown only when `Value` differs from the last saved value. Reset to Default
        // is shown only when it differs from the defaults, so both can appear at once.
        if (!DictionariesEqual(Value, OriginalValue))
        {
            RenderActionButton(builder, 0, "Undo All", Icons.Material.Filled.Undo, Undo);
        }

        if (!DictionariesEqual(Value, DefaultValue))
        {
            RenderActionButton(builder, 1, "Reset to Default", Icons.Material.Filled.RestartAlt, SetDefault);
        }
    }

    private void RenderActionButton(RenderTreeBuilder builder, int sequence, string text, string icon,
        Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Color", Color.Secondary);
        builder.AddComponentParameter(4, "StartIcon", icon);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        // Re-renders whenever the editable holder changes. The matching removal in `Dispose` stops
        // the service from calling back into a disposed component.
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // `InvokeAsync` moves the re-render onto the renderer's dispatcher, since the event can be
        // raised from outside it.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A key missing from `OriginalValue` counts as changed. That covers added rows and renamed
    /// keys, whose new id has no saved entry.
    /// </summary>
    private bool IsItemChanged(MongoId key) =>
        !OriginalValue.TryGetValue(key, out var original) || !LimitsEqual(Value[key], original);

    /// <summary>
    /// A rename is ignored if the new text is not a valid id, or if it would collide with another
    /// existing key. Either way the old row stays as it was.
    /// </summary>
    private async Task OnKeyChanged(MongoId oldKey, string newKeyValue)
    {
        if (!MongoId.IsValidMongoId(newKeyValue))
        {
            return;
        }

        var newMongoId = new MongoId(newKeyValue);
        if (Value.ContainsKey(newMongoId))
        {
            return;
        }

        // The existing limit object moves to the new key, and the old key is removed. The
        // dictionary therefore still holds one entry for this container.
        var existing = Value[oldKey];
        Value.Remove(oldKey);
        Value[newMongoId] = existing;
        await NotifyChange();
    }

    private async Task OnLimitChanged(MongoId key, int? keys, int? keycards)
    {
        // A new entry object replaces the old one rather than editing its fields.
        Value[key] = new LootInLooseContainerSpawnLimit { Keys = keys, Keycards = keycards };
        await NotifyChange();
    }

    private async Task AddItem()
    {
        // Re-checked here because the button's Disabled state reflects only the last render.
        if (!IsValidNewKey)
        {
            return;
        }

        Value[new MongoId(newKey)] = new LootInLooseContainerSpawnLimit { Keys = newKeys, Keycards = newKeycards };
        // The add row is cleared only after the entry has been stored.
        newKey = string.Empty;
        newKeys = null;
        newKeycards = null;
        await NotifyChange();
    }

    private async Task RemoveItem(MongoId key)
    {
        Value.Remove(key);
        await NotifyChange();
    }

    private async Task Undo()
    {
        // Cloning keeps `Value` and `OriginalValue` as separate objects, so later in-place row
        // edits cannot change the saved snapshot. `SetDefault` does the same for `DefaultValue`.
        Value = Clone(OriginalValue);
        await NotifyChange();
    }

    private async Task SetDefault()
    {
        Value = Clone(DefaultValue);
        await NotifyChange();
    }

    private async Task NotifyChange()
    {
        // Without an editable holder, nothing is reported, not even `ValueChanged`. Any in-place
        // change already made to `Value` remains.
        if (configService.EditablePresetHolder == null)
        {
            return;
        }

        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(Value);
        }

        // After each edit, the pending entry under `Key` is either dropped or registered. If
        // `Value` matches the saved snapshot again, for example after retyping the old numbers,
        // the entry is dropped. Otherwise it is registered with `Undo` as its revert action.
        if (DictionariesEqual(Value, OriginalValue))
        {
            configService.EditablePresetHolder.RemovePendingChange(Key);
        }
        else
        {
            configService.EditablePresetHolder.AddPendingChange(Key, Label, Undo);
        }
    }

    /// <summary>
    /// Copies each entry into a new object, so the result shares no limit instances with `source`.
    /// </summary>
    private static Dictionary<MongoId, LootInLooseContainerSpawnLimit> Clone(
        Dictionary<MongoId, LootInLooseContainerSpawnLimit> source) =>
        source.ToDictionary(
            kvp => kvp.Key,
            kvp => new LootInLooseContainerSpawnLimit { Keys = kvp.Value.Keys, Keycards = kvp.Value.Keycards });

    private static bool LimitsEqual(LootInLooseContainerSpawnLimit a, LootInLooseContainerSpawnLimit b) =>
        a.Keys == b.Keys && a.Keycards == b.Keycards;

    /// <summary>
    /// Order-insensitive: equal counts plus a successful lookup of every key with matching limits.
    /// For example, `{A:{1,null}}` equals `{A:{1,null}}`; `{A:{1,null}}` against `{B:{1,null}}`
    /// fails the lookup; `{A:{1,null}}` against `{A:{1,2}}` fails `LimitsEqual`.
    /// </summary>
    private static bool DictionariesEqual(
        Dictionary<MongoId, LootInLooseContainerSpawnLimit> first,
        Dictionary<MongoId, LootInLooseContainerSpawnLimit> second)
    {
        if (first.Count != second.Count)
        {
            return false;
        }

        return first.All(kvp => second.TryGetValue(kvp.Key, out var other) && LimitsEqual(kvp.Value, other));
    }

    // Locale-table backed suggestions, excluding ids already present as a key (a MongoId key can only
    // exist once in the dictionary).
    private async Task<IEnumerable<string>> SearchLocaleKeys(string? value, CancellationToken cts)
    {
        // Blank input returns no suggestions without touching the locale cache.
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<string>();
        }

        // A cancelled token makes the delay throw, so a superseded search ends before the scan.
        await Task.Delay(5, cts);

        // Scans every cached locale key, keeping those whose localized text contains the input,
        // ignoring case. It then removes keys already in `Value` and materializes the list before
        // returning.
        return localeCacheService.FetchCacheKeys()
            .Where(key => localeCacheService.FetchLocale(key).Contains(value, StringComparison.InvariantCultureIgnoreCase))
            .Where(key => !Value.ContainsKey(key))
            .Select(key => key.ToString())
            .ToList();
    }
}
