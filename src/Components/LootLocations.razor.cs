/*
 * Renders the per-location loot settings as a Blazor component whose render tree is built by hand.
 * For each entry of a fixed location table that passes the cascaded filter text, it emits a header
 * item and then a set of sliders. The sliders cover loose loot, static loot, optional marked and
 * ref room multipliers, and the loot generator limit. Each slider reads its value from the
 * editable preset, writes changes back through its ValueChanged callback, and shows the loaded
 * config's value as the original. The component subscribes to the service's holder-changed event
 * when initialized, unsubscribes on dispose, and re-renders whenever that event fires.
 */
using LotsofLoot.Models.Preset;
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace LotsofLoot.Web.Components;

public class LootLocations : ComponentBase, IDisposable
{
    /// <summary>
    /// Passed only to the loose and static loot sliders; the room multiplier and limit sliders get
    /// no warning text.
    /// </summary>
    private const string HighValueWarning =
        "Setting this value too high can cause the client to take a lot longer to load or not load at all any more, use higher values with caution";

    /// <summary>
    /// The order of this table is the render order. Key builds each setting key and is matched by
    /// the filter. MapId indexes the preset's per-map values, Name is shown in the header, and
    /// DefaultLimit feeds the limit slider's default. The two flags gate the room sliders, so Woods
    /// gets a ref room slider but no marked room slider.
    /// </summary>
    private static readonly LocationDefinition[] Locations =
    [
        new("Customs", "bigmap", "Customs", 10000, true),
        new("FactoryDay", "factory4_day", "Factory (Day)", 2000),
        new("FactoryNight", "factory4_night", "Factory (Night)", 2000),
        new("Woods", "woods", "Woods", 10000, false, true),
        new("Interchange", "interchange", "Interchange", 30000, false, true),
        new("Laboratory", "laboratory", "Laboratory", 10000),
        new("Reserve", "rezervbase", "Reserve", 30000, true),
        new("Shoreline", "shoreline", "Shoreline", 20000, false, true),
        new("StreetsOfTarkov", "tarkovstreets", "Streets of Tarkov", 30000, true),
        new("Lighthouse", "lighthouse", "Lighthouse", 20000, true, true),
        new("GroundZero", "sandbox", "Ground Zero", 10000),
        new("GroundZeroHigh", "sandbox_high", "Ground Zero (High)", 10000),
        new("Labyrinth", "labyrinth", "Labyrinth", 3000)
    ];

    /// <summary>
    /// Assigned by injection before OnInitialized runs, which is where it is first used.
    /// </summary>
    [Inject] private ConfigService configService { get; set; } = null!;
    /// <summary>
    /// May be null or whitespace; IsLocationVisible treats both as no filter.
    /// </summary>
    [CascadingParameter(Name = "SettingsFilterText")] private string FilterText { get; set; }

    /// <summary>
    /// Re-read on every access, so a render after the holder changes reads and edits the current
    /// editable preset.
    /// </summary>
    private LotsofLootPresetConfig Preset => configService.EditablePresetHolder.presetConfig;
    /// <summary>
    /// Source of each slider's OriginalValue, so the edited value can be compared against the
    /// loaded config.
    /// </summary>
    private LotsofLootPresetConfig Original => configService.LotsofLootPresetConfig;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var location in Locations)
        {
            // A hidden location emits no components at all, neither its header nor any of its
            // sliders.
            if (!IsLocationVisible(location)) continue;

            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            // The header is passed as nested RenderFragments; each nested builder writes its own
            // content into the MudItem and MudPaper children.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudPaper>(3);
                itemBuilder.AddComponentParameter(4, "Class", "align-center mud-width-full ma-1");
                itemBuilder.AddComponentParameter(5, "Elevation", 0);
                itemBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<MudText>(7);
                    paperBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(9, location.Name)));
                    paperBuilder.CloseComponent();
                    paperBuilder.AddMarkupContent(10, "\n            ");
                    paperBuilder.OpenComponent<MudDivider>(11);
                    paperBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ConfigSlider<double>>(12);
            // For Customs this yields "Loot.Locations.CustomsLooseLootMultiplier"; the Key part
            // differs from MapId, which is "bigmap".
            builder.AddComponentParameter(13, "Key", "Loot.Locations." + location.Key + "LooseLootMultiplier");
            builder.AddComponentParameter(14, "Label", "Loose loot multiplier");
            builder.AddComponentParameter(15, "Tooltip", "Sets the loose loot multiplier");
            builder.AddComponentParameter(16, "Value", Preset.LooseLootMultiplier[location.MapId]);
            builder.AddComponentParameter(17, "ValueChanged",
                EventCallback.Factory.Create<double>(this, value => Preset.LooseLootMultiplier[location.MapId] = value));
            builder.AddComponentParameter(18, "OriginalValue", Original.LooseLootMultiplier[location.MapId]);
            builder.AddComponentParameter(19, "WarningText", HighValueWarning);
            builder.AddComponentParameter(20, "Min", 1d);
            builder.AddComponentParameter(21, "Max", 50d);
            builder.AddComponentParameter(22, "Steps", 0.5);
            builder.AddComponentParameter(23, "DefaultValue", 7.5);
            builder.CloseComponent();

            builder.OpenComponent<ConfigSlider<double>>(24);
            builder.AddComponentParameter(25, "Key", "Loot.Locations." + location.Key + "StaticLootMultiplier");
            builder.AddComponentParameter(26, "Label", "Static loot multiplier");
            builder.AddComponentParameter(27, "Tooltip", "Sets the static loot multiplier");
            builder.AddComponentParameter(28, "Value", Preset.StaticLootMultiplier[location.MapId]);
            builder.AddComponentParameter(29, "ValueChanged",
                EventCallback.Factory.Create<double>(this, value => Preset.StaticLootMultiplier[location.MapId] = value));
            builder.AddComponentParameter(30, "OriginalValue", Original.StaticLootMultiplier[location.MapId]);
            builder.AddComponentParameter(31, "WarningText", HighValueWarning);
            builder.AddComponentParameter(32, "Min", 1d);
            builder.AddComponentParameter(33, "Max", 50d);
            builder.AddComponentParameter(34, "Steps", 0.5);
            builder.AddComponentParameter(35, "DefaultValue", 2d);
            builder.CloseComponent();

            // Per the table, only Customs, Reserve, Streets of Tarkov and Lighthouse get this
            // slider.
            if (location.HasMarkedRoom)
            {
                builder.OpenComponent<ConfigSlider<double>>(36);
                builder.AddComponentParameter(37, "Key", "Loot.Locations." + location.Key + "MarkedLootMultiplier");
                builder.AddComponentParameter(38, "Label", "Marked room loot multiplier");
                builder.AddComponentParameter(39, "Tooltip", "Sets the Marked room loot multiplier, the higher the value the more item probability");
                builder.AddComponentParameter(40, "Value", Preset.MarkedRoomConfig.Multiplier[location.MapId]);
                builder.AddComponentParameter(41, "ValueChanged",
                    EventCallback.Factory.Create<double>(this, value => Preset.MarkedRoomConfig.Multiplier[location.MapId] = value));
                builder.AddComponentParameter(42, "OriginalValue", Original.MarkedRoomConfig.Multiplier[location.MapId]);
                // Room multipliers allow a lower minimum (0.5) and half the maximum (25) of the
                // loose and static sliders.
                builder.AddComponentParameter(43, "Min", 0.5);
                builder.AddComponentParameter(44, "Max", 25d);
                builder.AddComponentParameter(45, "Steps", 0.5);
                builder.AddComponentParameter(46, "DefaultValue", 4d);
                builder.CloseComponent();
            }

            // Per the table, only Woods, Interchange, Shoreline and Lighthouse get this slider.
            if (location.HasRefRoom)
            {
                builder.OpenComponent<ConfigSlider<double>>(47);
                builder.AddComponentParameter(48, "Key", "Loot.Locations." + location.Key + "RefLootMultiplier");
                builder.AddComponentParameter(49, "Label", "Ref room loot multiplier");
                builder.AddComponentParameter(50, "Tooltip", "Sets the Ref room loot multiplier, the higher the value the more item probability");
                builder.AddComponentParameter(51, "Value", Preset.RefRoomConfig.Multiplier[location.MapId]);
                builder.AddComponentParameter(52, "ValueChanged",
                    EventCallback.Factory.Create<double>(this, value => Preset.RefRoomConfig.Multiplier[location.MapId] = value));
                builder.AddComponentParameter(53, "OriginalValue", Original.RefRoomConfig.Multiplier[location.MapId]);
                builder.AddComponentParameter(54, "Min", 0.5);
                builder.AddComponentParameter(55, "Max", 25d);
                builder.AddComponentParameter(56, "Steps", 0.5);
                builder.AddComponentParameter(57, "DefaultValue", 2d);
                builder.CloseComponent();
            }

            // Integer slider, unlike the double sliders above, so its callback is created for int.
            builder.OpenComponent<ConfigSlider<int>>(58);
            builder.AddComponentParameter(59, "Key", "Loot.Locations." + location.Key + "LootGeneratorLimit");
            builder.AddComponentParameter(60, "Label", "Loot generator limit");
            builder.AddComponentParameter(61, "Tooltip", "Sets the limit on the amount of loot that will be generated");
            builder.AddComponentParameter(62, "Value", Preset.Limits[location.MapId]);
            builder.AddComponentParameter(63, "ValueChanged",
                EventCallback.Factory.Create<int>(this, value => Preset.Limits[location.MapId] = value));
            builder.AddComponentParameter(64, "OriginalValue", Original.Limits[location.MapId]);
            builder.AddComponentParameter(65, "Min", 1000);
            builder.AddComponentParameter(66, "Max", 50000);
            builder.AddComponentParameter(67, "Steps", 1000);
            // Unlike the other sliders' fixed defaults, this one comes from the table: 2000 for
            // each Factory entry and 30000 for Interchange. These sit within the 1000 to 50000
            // range in steps of 1000.
            builder.AddComponentParameter(68, "DefaultValue", location.DefaultLimit);
            builder.CloseComponent();
        }
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Lets the component re-render when the service signals a holder change, since Preset then
        // reads from the new holder.
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Removes the handler so the service no longer references this component once it is
        // disposed.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // InvokeAsync runs StateHasChanged on the component's dispatcher, because the event may be
        // raised outside a render; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A location is shown when there is no filter, when the filter matches its name or key, or
    /// when it matches a label of a slider the location has. The three shared labels show every
    /// location. A room label shows only flagged locations, so a filter matching only "Ref room
    /// loot multiplier" shows Woods, Interchange, Shoreline and Lighthouse. A shown location still
    /// renders all of its sliders, not just the one that matched.
    /// </summary>
    private bool IsLocationVisible(LocationDefinition location)
    {
        if (string.IsNullOrWhiteSpace(FilterText)) return true;
        if (SettingsFilter.Matches(FilterText, location.Name, location.Key)) return true;

        return new[] { "Loose loot multiplier", "Static loot multiplier", "Loot generator limit" }.Any(label => SettingsFilter.Matches(FilterText, label))
               || location.HasMarkedRoom && SettingsFilter.Matches(FilterText, "Marked room loot multiplier")
               || location.HasRefRoom && SettingsFilter.Matches(FilterText, "Ref room loot multiplier");
    }

    /// <summary>
    /// The two room flags default to false, so table entries that pass four arguments have neither
    /// room slider.
    /// </summary>
    private sealed record LocationDefinition(
        string Key,
        string MapId,
        string Name,
        int DefaultLimit,
        bool HasMarkedRoom = false,
        bool HasRefRoom = false);
}
