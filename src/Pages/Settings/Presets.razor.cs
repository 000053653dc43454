/*
 * Code-behind for a Blazor settings page where the user picks a config preset to load and chooses
 * which presets belong to the randomization rotation. Toggle and checkbox handlers change
 * LotsofLootConfig, then go through SaveModConfig, which writes the config through ConfigService
 * and reports the outcome in a snackbar. SelectedPreset starts as the currently loaded preset and
 * changes when a preset is created.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using LotsofLoot.Services;
using static LotsofLoot.Services.ConfigService;

namespace LotsofLoot.Web.Pages.Settings;

public partial class Presets : ComponentBase
{
    [Inject]
    private ISnackbar snackbar { get; set; } = null!;

    [Inject]
    private ConfigService configService { get; set; } = null!;

    private string SelectedPreset = string.Empty;

    protected override void OnInitialized()
    {
        SelectedPreset = configService.CurrentlyLoadedPreset;
    }

    /// <summary>
    /// Not cached: each access reads LotsofLootConfig.RandomizedPresets again.
    /// </summary>
    private List<string> SelectedForRandomization => LotsofLootConfig.RandomizedPresets;

    private async System.Threading.Tasks.Task OnRandomizeToggled(bool enabled)
    {
        // The flag is set before saving, so it stays changed in memory even if the write fails.
        LotsofLootConfig.RandomizePresets = enabled;
        if (enabled && SelectedForRandomization.Count == 0)
        {
            // otherwise there would be nothing to randomize
            SelectedForRandomization.Add(configService.CurrentlyLoadedPreset);
        }
        await SaveModConfig(enabled ? "Randomization enabled" : "Randomization disabled");
    }

    private async System.Threading.Tasks.Task OnPresetSelectionChanged(string preset, bool selected)
    {
        // Matching entries are removed case-insensitively before any add, so the rotation never
        // gains a duplicate differing only in case; with "Default" listed, selecting "default"
        // leaves just "default".
        SelectedForRandomization.RemoveAll(existing => string.Equals(existing, preset, System.StringComparison.OrdinalIgnoreCase));
        if (selected)
        {
            SelectedForRandomization.Add(preset);
        }
        await SaveModConfig(selected ? $"'{preset}' added to the rotation" : $"'{preset}' removed from the rotation");
    }

    private async System.Threading.Tasks.Task SaveModConfig(string message)
    {
        try
        {
            // Any exception is caught and shown as an error snackbar, but the in-memory changes
            // stay.
            await configService.WriteConfig();
            snackbar.Add(message, Severity.Success);
        }
        catch (System.Exception e)
        {
            snackbar.Add($"Could not write config.json: {e.Message}", Severity.Error);
        }
    }

    private async System.Threading.Tasks.Task OnPresetCreated(string preset)
    {
        SelectedPreset = preset;
        snackbar.Add($"Created preset '{preset}' and switched to it", Severity.Success);
        // InvokeAsync runs the re-render on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private void OnPresetFailed(string message)
    {
        snackbar.Add(message, Severity.Error);
    }

    private async System.Threading.Tasks.Task OnLoadClicked()
    {
        // Ordinal, case-sensitive comparison; re-loading the active preset does nothing and shows
        // no message.
        if (SelectedPreset == configService.CurrentlyLoadedPreset)
        {
            return;
        }
        isLoading = true;
        if (await configService.LoadPresetConfig(SelectedPreset))
        {
            snackbar.Add($"Loaded preset '{SelectedPreset}' successfully!", Severity.Success);
            isLoading = false;
        }
        else
        {
            snackbar.Add($"Failed to load preset '{SelectedPreset}'", Severity.Error);
            isLoading = false;
        }
    }
}
