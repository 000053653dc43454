/*
 * Backs a Blazor editor for a dictionary of MongoId keys to doubles, where rows can be re-keyed,
 * revalued, added, removed, or reset to the original or default contents. Every edit changes Value
 * in place or replaces it, then calls NotifyChange. NotifyChange passes the dictionary to the
 * parent and records or clears a pending change on the config service's editable preset holder.
 * The component subscribes to the holder-changed event when initialized, re-renders on each event,
 * and unsubscribes when disposed. Key suggestions and display names come from the locale cache,
 * using item or item-group lookups according to Source.
 */
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Web.Components;

public partial class ConfigMongoIdDictionary : IDisposable
{
    public enum LocaleSource
    {
        Items,
        ItemGroups,
    }

    [Parameter, EditorRequired]
    public required string Key { get; set; }

    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public string Tooltip { get; set; }

    [Parameter]
    public string WarningText { get; set; }

    [Parameter]
    public LocaleSource Source { get; set; } = LocaleSource.Items;

    [Parameter, EditorRequired]
    public required Dictionary<MongoId, double> Value { get; set; }

    [Parameter]
    public EventCallback<Dictionary<MongoId, double>> ValueChanged { get; set; }

    [Parameter, EditorRequired]
    public required Dictionary<MongoId, double> OriginalValue { get; set; }

    [Parameter]
    public bool ShowUndo { get; set; } = true;

    [Parameter]
    public bool ShowDefault { get; set; } = true;

    [Parameter, EditorRequired]
    public required Dictionary<MongoId, double> DefaultValue { get; set; }

    [Inject]
    private LocaleCacheService localeCacheService { get; set; }

    [Inject]
    ConfigService configService { get; set; }

    [CascadingParameter(Name = "SettingsFilterText")]
    private string FilterText { get; set; }

    private bool MatchesFilter => SettingsFilter.Matches(FilterText, Label, Key, Tooltip);

    private string EntityLabel => Source == LocaleSource.ItemGroups ? "Group" : "Item";

    private string EntityNoun => Source == LocaleSource.ItemGroups ? "group" : "item";

    /// <summary>
    /// Copies the entries into a new list on every read, so the rendered rows are separate from the
    /// dictionary that the handlers change.
    /// </summary>
    private List<KeyValuePair<MongoId, double>> Rows => [.. Value];

    private bool ShouldVirtualize => Value.Count > VirtualizeThreshold;

    /// <summary>
    /// Only keys still in Value are checked, so keys removed since the original do not add to this
    /// count.
    /// </summary>
    private int ChangedCount => Value.Count(kvp => IsItemChanged(kvp.Key));

    private bool IsValidNewKey => MongoId.IsValidMongoId(newKey) && !Value.ContainsKey(new MongoId(newKey));

    private const int VirtualizeThreshold = 12;

    private string newKey = string.Empty;

    private double newValue;

    protected override void OnInitialized()
    {
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // InvokeAsync moves the re-render onto the renderer's context, since the event may be
        // raised from elsewhere.
        InvokeAsync(StateHasChanged);
    }

    private string FetchName(string id)
    {
        return Source == LocaleSource.ItemGroups
            ? localeCacheService.FetchItemGroupLocale(id)
            : localeCacheService.FetchLocale(id);
    }

    private IEnumerable<MongoId> FetchKeys()
    {
        return Source == LocaleSource.ItemGroups
            ? localeCacheService.FetchItemGroupCacheKeys()
            : localeCacheService.FetchCacheKeys();
    }

    private bool IsItemChanged(MongoId key)
    {
        // A key missing from OriginalValue, such as a newly added row, counts as changed; the key
        // must exist in Value, or the indexer throws.
        return !OriginalValue.TryGetValue(key, out var original) || Value[key] != original;
    }

    private async Task OnKeyChanged(MongoId oldKey, string newKeyValue)
    {
        // An invalid or already used key is ignored, and the row keeps its old key and value.
        if (!MongoId.IsValidMongoId(newKeyValue))
        {
            return;
        }

        var newKeyId = new MongoId(newKeyValue);

        if (Value.ContainsKey(newKeyId))
        {
            return;
        }

        var val = Value[oldKey];
        Value.Remove(oldKey);
        Value[newKeyId] = val;

        await NotifyChange();
    }

    private async Task OnValueChanged(MongoId key, double newVal)
    {
        Value[key] = newVal;
        await NotifyChange();
    }

    private async Task AddItem()
    {
        if (!IsValidNewKey)
        {
            return;
        }

        var id = new MongoId(newKey);
        Value[id] = newValue;
        // The input fields are cleared only after the entry is stored.
        newKey = string.Empty;
        newValue = 0;
        await NotifyChange();
    }

    private async Task RemoveItem(MongoId key)
    {
        Value.Remove(key);
        await NotifyChange();
    }

    private async Task Undo()
    {
        // Copies the dictionary, so later in-place edits cannot change OriginalValue.
        Value = new Dictionary<MongoId, double>(OriginalValue);
        await NotifyChange();
    }

    private async Task SetDefault()
    {
        Value = new Dictionary<MongoId, double>(DefaultValue);
        await NotifyChange();
    }

    private async Task NotifyChange()
    {
        // With no holder, neither the parent nor the holder is notified, though in-place edits to
        // Value have already happened.
        if (configService.EditablePresetHolder == null)
        {
            return;
        }

        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(Value);
        }

        // Values are compared with exact double equality.
        if (DictionariesEqual(Value, OriginalValue))
        {
            configService.EditablePresetHolder.RemovePendingChange(Key);
        }
        else
        {
            // Undo is passed in so the holder can revert this setting later.
            configService.EditablePresetHolder.AddPendingChange(Key, Label, Undo);
        }
    }

    private static bool DictionariesEqual(Dictionary<MongoId, double> first, Dictionary<MongoId, double> second)
    {
        // Equal counts plus every entry of first being found in second with the same value means
        // both have the same key set.
        return first.Count == second.Count && first.All(kvp => second.TryGetValue(kvp.Key, out var val) && val == kvp.Value);
    }

    private async Task<IEnumerable<string>> SearchLocaleKeys(string value, CancellationToken cts)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<string>();
        }

        // Cancellation throws here, before the full key scan runs.
        await Task.Delay(5, cts);

        // Keeps keys whose localized name contains the text, ignoring case, and drops keys already
        // in the dictionary.
        return FetchKeys()
            .Where(key => FetchName(key).Contains(value, StringComparison.InvariantCultureIgnoreCase))
            .Where(key => !Value.ContainsKey(key))
            .Select(key => key.ToString())
            .ToList();
    }
}
