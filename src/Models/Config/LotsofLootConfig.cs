namespace LotsofLoot.Models.Config;

/// <summary>The mod's config.json.</summary>
public class LotsofLootConfig
{
    /// <summary>The preset loaded at start, a file name in Presets/ without ".json".</summary>
    public string PresetName { get; set; } = "default";
    public bool IsDebugEnabled { get; set; }
    public bool RandomizePresets { get; set; }
    public List<string> RandomizedPresets { get; set; } = [];
}
