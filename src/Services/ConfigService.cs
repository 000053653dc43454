using System.Text.Json;
using LotsofLoot.Models.Config;
using LotsofLoot.Models.Preset;
using Microsoft.Extensions.Logging;
using SPTarkov.DI.Annotations;

namespace LotsofLoot.Services;

/// <summary>
/// Reads and writes the mod's config.json and its presets in Presets/, and holds the loaded preset with
/// the editable copy that the pages change.
/// </summary>
[Injectable]
public class ConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerOptions.Web) { WriteIndented = true };

    private readonly ILogger<ConfigService> logger;
    private readonly string modFolder;

    /// <param name="modFolder">The folder of config.json and Presets/; the mod assembly's folder when not given.</param>
    public ConfigService(ILogger<ConfigService> logger, string? modFolder = null)
    {
        this.logger = logger;
        this.modFolder = modFolder ?? Path.GetDirectoryName(typeof(ConfigService).Assembly.Location)!;
        LotsofLootConfig = ReadJson<LotsofLootConfig>(ConfigPath);
        CurrentlyLoadedPreset = LotsofLootConfig.PresetName;
        LotsofLootPresetConfig = ReadJson<LotsofLootPresetConfig>(PresetPath(CurrentlyLoadedPreset));
        EditablePresetHolder = new EditablePresetHolder(LotsofLootPresetConfig);
    }

    public static LotsofLootConfig LotsofLootConfig { get; private set; } = new();

    public LotsofLootMetadata ModMetadata { get; } = new();

    /// <summary>The loaded preset as saved.</summary>
    public LotsofLootPresetConfig LotsofLootPresetConfig { get; private set; }

    public EditablePresetHolder EditablePresetHolder { get; private set; }

    /// <summary>Raised when a save, reload or preset switch replaces the holder.</summary>
    public event Action? EditablePresetHolderChanged;

    public string CurrentlyLoadedPreset { get; private set; }

    private string ConfigPath => Path.Combine(modFolder, "config.json");

    private string PresetsFolder => Path.Combine(modFolder, "Presets");

    private string PresetPath(string name) => Path.Combine(PresetsFolder, name + ".json");

    /// <summary>Writes the edited preset to its file; throws when it can't be written.</summary>
    public async Task SavePendingChanges()
    {
        var preset = EditablePresetHolder.presetConfig;
        await WriteJson(PresetPath(CurrentlyLoadedPreset), preset);
        SwitchTo(CurrentlyLoadedPreset, preset);
    }

    /// <summary>Reads the loaded preset's file again, discarding every pending change.</summary>
    public Task ReloadConfig()
    {
        SwitchTo(CurrentlyLoadedPreset, ReadJson<LotsofLootPresetConfig>(PresetPath(CurrentlyLoadedPreset)));
        return Task.CompletedTask;
    }

    /// <summary>Switches to another preset, which config.json then names for the next start.</summary>
    public async Task<bool> LoadPresetConfig(string name)
    {
        try
        {
            var preset = ReadJson<LotsofLootPresetConfig>(PresetPath(name));
            LotsofLootConfig.PresetName = name;
            await WriteConfig();
            SwitchTo(name, preset);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not load preset '{Preset}'", name);
            return false;
        }
    }

    public List<string> GetPresets() =>
        Directory.EnumerateFiles(PresetsFolder, "*.json").Select(path => Path.GetFileNameWithoutExtension(path)).Order().ToList();

    public bool PresetExists(string name) => GetPresets().Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>Saves a copy of the config as a new preset and switches to it.</summary>
    public async Task<bool> CreatePresetFrom(string name, LotsofLootPresetConfig config)
    {
        try
        {
            await WriteJson(PresetPath(name), config);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not create preset '{Preset}'", name);
            return false;
        }

        return await LoadPresetConfig(name);
    }

    public Task WriteConfig() => WriteJson(ConfigPath, LotsofLootConfig);

    private void SwitchTo(string name, LotsofLootPresetConfig preset)
    {
        CurrentlyLoadedPreset = name;
        LotsofLootPresetConfig = preset;
        EditablePresetHolder = new EditablePresetHolder(preset);
        EditablePresetHolderChanged?.Invoke();
    }

    private static T ReadJson<T>(string path) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions) ?? throw new InvalidDataException($"'{path}' is empty");

    private static Task WriteJson<T>(string path, T value) => File.WriteAllTextAsync(path, JsonSerializer.Serialize(value, JsonOptions));
}
