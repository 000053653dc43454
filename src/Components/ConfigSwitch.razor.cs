/*
 * A Blazor toggle for one boolean setting that tracks edits against OriginalValue and records them
 * as pending changes in the config service's editable preset holder. User changes, Undo and
 * SetDefault all go through OnValueChanged, which sets the value, notifies the parent and then
 * adds or removes the pending entry under Key. The component subscribes to the holder's change
 * event when initialized and unsubscribes on dispose, so it re-renders whenever the holder
 * changes.
 */
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;

namespace LotsofLoot.Web.Components;

public partial class ConfigSwitch : ComponentBase, IDisposable
{
    [Parameter] public required string Key { get; set; }
    [Parameter] public required string Label { get; set; }
    [Parameter] public string Tooltip { get; set; }
    [Parameter] public string? WarningText { get; set; }
    [Parameter] public required bool Value { get; set; }
    [Parameter] public EventCallback<bool> ValueChanged { get; set; }
    [Parameter] public required bool OriginalValue { get; set; }
    [Parameter] public required bool DefaultValue { get; set; }
    [Parameter] public bool ShowUndo { get; set; } = true;
    [Parameter] public bool ShowDefault { get; set; } = true;

    [Inject] private ConfigService configService { get; set; } = null!;
    [CascadingParameter(Name = "SettingsFilterText")] private string? FilterText { get; set; }

    private bool MatchesFilter => SettingsFilter.Matches(
        FilterText,
        Label,
        Key,
        Tooltip
    );

    private bool IsChanged => Value != OriginalValue;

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
        // InvokeAsync runs the re-render on the component's dispatcher; the returned task is
        // discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task OnValueChanged(bool newValue)
    {
        Value = newValue;

        if (ValueChanged.HasDelegate)
            await ValueChanged.InvokeAsync(Value);

        // Returning to OriginalValue removes the entry rather than keeping a no-op change;
        // otherwise Undo is stored as the revert callback.
        if (newValue == OriginalValue)
            configService.EditablePresetHolder.RemovePendingChange(Key);
        else
            configService.EditablePresetHolder.AddPendingChange(
                Key,
                Label,
                Undo
            );
    }

    private Task Undo()
    {
        return OnValueChanged(OriginalValue);
    }

    private Task SetDefault()
    {
        return OnValueChanged(DefaultValue);
    }
}
