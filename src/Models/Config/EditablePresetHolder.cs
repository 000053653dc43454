using System.Text.Json;
using LotsofLoot.Models.Preset;

namespace LotsofLoot.Models.Config;

/// <summary>A setting edited but not saved yet; Revert runs the editor's own undo.</summary>
public sealed record PendingChange(string Key, string Label, Func<Task> RevertAction)
{
    public Task Revert() => RevertAction();
}

/// <summary>The copy of the loaded preset that the pages edit, and the edits not saved yet by setting key.</summary>
public class EditablePresetHolder(LotsofLootPresetConfig loadedPreset)
{
    /// <summary>A deep copy, so edits never reach the loaded preset.</summary>
    public LotsofLootPresetConfig presetConfig = JsonSerializer.Deserialize<LotsofLootPresetConfig>(JsonSerializer.Serialize(loadedPreset))!;

    private readonly Dictionary<string, PendingChange> pendingChanges = [];

    public event Action? PendingChangesUpdated;

    public void AddPendingChange(string key, string label, Func<Task> revert)
    {
        pendingChanges[key] = new PendingChange(key, label, revert);
        PendingChangesUpdated?.Invoke();
    }

    public void RemovePendingChange(string key)
    {
        pendingChanges.Remove(key);
        PendingChangesUpdated?.Invoke();
    }

    public List<PendingChange> GetPendingChanges() => [.. pendingChanges.Values];

    public int CountPendingChanges(string prefix) => pendingChanges.Keys.Count(key => key.StartsWith(prefix, StringComparison.Ordinal));
}
