/*
 * Razor component code-behind that keeps the view in step with the configuration service. It
 * subscribes to the service's editable-preset-holder change event when initialized, re-renders
 * whenever that event fires, and unsubscribes on disposal. It also holds static default tables of
 * per-id spawn limits and per-id blacklists for loose-container loot, built once and shared by
 * every instance.
 */
using LotsofLoot.Models.Preset;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Web.Components;

public partial class LooseContainerLoot : ComponentBase, IDisposable {
    /// <summary>
    /// Set by the framework's dependency injection before OnInitialized runs; the null! initializer
    /// only silences the nullable warning.
    /// </summary>
    [Inject] private ConfigService configService { get; set; } = null!;

    /// <summary>
    /// One shared source array, spread into several entries of DefaultBlacklist below.
    /// </summary>
    private static readonly MongoId[] DefaultBlacklistedKeycards = ["664d3db6db5dea2bad286955", "664d3dd590294949fe2d81b7", "664d3ddfdda2e85aca370d75", "664d3de85f2355673b09aed5"];

    /// <summary>
    /// Maps each id to its own limit object. Properties left out, such as Keys on the first three
    /// entries, keep whatever default LootInLooseContainerSpawnLimit gives them; for example, one
    /// entry sets Keys = 3 and Keycards = 1.
    /// </summary>
    private static readonly Dictionary<MongoId, LootInLooseContainerSpawnLimit> DefaultSpawnLimits = new() {
                                                                                                              { "60b0f6c058e0b0481a09ad11", new LootInLooseContainerSpawnLimit { Keycards = 0 } },
                                                                                                              { "5783c43d2459774bbe137486", new LootInLooseContainerSpawnLimit { Keycards = 0 } },
                                                                                                              { "619cbf9e0a7c3a1a2731940a", new LootInLooseContainerSpawnLimit { Keycards = 2 } },
                                                                                                              { "590c60fc86f77412b13fddcf", new LootInLooseContainerSpawnLimit { Keys = 3, Keycards = 1 } },
                                                                                                              { "5d235bb686f77443f4331278", new LootInLooseContainerSpawnLimit { Keys = 3, Keycards = 1 } },
                                                                                                              { "59fafd4b86f7745ca07e1232", new LootInLooseContainerSpawnLimit { Keys = 5 } },
                                                                                                              { "62a09d3bcf4a99369e262447", new LootInLooseContainerSpawnLimit { Keys = 2 } },
                                                                                                              { "67d3ed3271c17ff82e0a5b0b", new LootInLooseContainerSpawnLimit { Keys = 5, Keycards = 2 } }
                                                                                                          };

    /// <summary>
    /// Each spread builds a new List, so no entry shares storage with DefaultBlacklistedKeycards or
    /// with another entry. The last entry holds the four shared ids plus three more, seven in all;
    /// those three also appear as keys in DefaultSpawnLimits.
    /// </summary>
    private static readonly Dictionary<MongoId, List<MongoId>> DefaultBlacklist = new() {
                                                                                            { "590c60fc86f77412b13fddcf", [.. DefaultBlacklistedKeycards] },
                                                                                            { "5d235bb686f77443f4331278", [.. DefaultBlacklistedKeycards] },
                                                                                            { "59fafd4b86f7745ca07e1232", [.. DefaultBlacklistedKeycards] },
                                                                                            { "62a09d3bcf4a99369e262447", [.. DefaultBlacklistedKeycards] },
                                                                                            {
                                                                                                "67d3ed3271c17ff82e0a5b0b",
                                                                                                [
                                                                                                    .. DefaultBlacklistedKeycards,
                                                                                                    "59fafd4b86f7745ca07e1232",
                                                                                                    "62a09d3bcf4a99369e262447",
                                                                                                    "619cbf9e0a7c3a1a2731940a"
                                                                                                ]
                                                                                            }
                                                                                        };

    /// <summary>
    /// Subscribes once per component instance; Dispose removes the same handler.
    /// </summary>
    protected override void OnInitialized() {
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    /// <summary>
    /// Without this unsubscribe the service's event would keep a reference to a disposed component
    /// and keep calling it.
    /// </summary>
    public void Dispose() {
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    /// <summary>
    /// The event may be raised off the renderer's synchronization context, so StateHasChanged is
    /// dispatched through InvokeAsync. The returned task is not awaited, so the handler returns at
    /// once.
    /// </summary>
    private void OnHolderChanged() {
        InvokeAsync(StateHasChanged);
    }
}
