/*
 * Backs the general settings page: toggling debug sets the flag in the shared static config, saves
 * it through the injected config service and shows success or the error in a snackbar. The page
 * subscribes to the service's preset-holder change event on init, unsubscribes on dispose, and
 * re-renders whenever the event fires.
 */
using LotsofLoot.Services;
using LotsofLoot.Web.Layouts;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Web.Layout;

namespace LotsofLoot.Web.Pages.Settings;

[Route("/lotsofloot/settings/general")]
[Layout(typeof(BaseMudBlazorLayout))]
public partial class General : ComponentBase, IDisposable
{
    private static Dictionary<MongoId, double> defaultPriceCorrection = new Dictionary<MongoId, double>
    {
    { "5c0a840b86f7742ffa4f2482", 15000000 },
    { "59fb023c86f7746d0d4b423c", 7000000 },
    { "64d4b23dc1b37504b41ac2b6", 1000000 }
    };
    
    [Inject] private ConfigService configService { get; set; }
    [Inject] private ISnackbar snackbar { get; set; }

    protected override void OnInitialized()
    {
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }
    
    private async Task OnDebugChanged(bool enabled)
    {
        // The flag is set before the write, so it stays changed in memory even if saving fails.
        ConfigService.LotsofLootConfig.IsDebugEnabled = enabled;

        try
        {
            await configService.WriteConfig();
            snackbar.Add(enabled ? "Debug logging enabled" : "Debug logging disabled", Severity.Success);
        }
        catch (Exception ex)
        {
            snackbar.Add("Could not write config.json: " + ex.Message, Severity.Error);
        }
    }

    public void Dispose()
    {
        // Without this, the service's event would keep a reference to the disposed page.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // InvokeAsync runs the re-render on the component's dispatcher whatever thread raises the
        // event; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }
}
