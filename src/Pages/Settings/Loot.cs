/*
 * Shows the loot settings page, reached at its route inside the shared MudBlazor layout, as a
 * header followed by a filter bar that wraps four collapsible panels. The marked room and ref room
 * panels hold dictionary editors bound to the editable preset held by ConfigService. Each editor
 * reads the loaded preset as its original value, a static dictionary as its default, and the
 * editable preset as its current value, and writes changes back into that editable preset. The
 * page subscribes to the service's holder-changed event when it is initialized, re-renders
 * whenever that event fires, and unsubscribes in Dispose.
 */
using LotsofLoot.Services;
using LotsofLoot.Web.Components;
using LotsofLoot.Web.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Web.Layout;

namespace LotsofLoot.Web.Pages.Settings;

[Layout(typeof(BaseMudBlazorLayout))]
[Route("/lotsofloot/settings/loot")]
public class Loot : ComponentBase, IDisposable
{
    /// <summary>
    /// The framework sets this before OnInitialized runs, so the null-forgiving default only quiets
    /// nullable warnings and is never read.
    /// </summary>
    [Inject]
    private ConfigService configService { get; set; } = default!;

    /// <summary>
    /// Each panel flag starts true, so every panel is open on first render. The panel's
    /// ExpandedChanged callback writes the flag back, so a later re-render keeps the open or closed
    /// state the user chose.
    /// </summary>
    private bool locationsExpanded = true;
    private bool markedRoomExpanded = true;
    private bool refRoomExpanded = true;
    private bool looseContainerExpanded = true;

    /// <summary>
    /// Ten default weights passed as the marked room editor's DefaultValue. The field is static, so
    /// one dictionary is shared by every instance of the page, and it is handed over as a
    /// reference, not rebuilt per render.
    /// </summary>
    private static Dictionary<MongoId, double> DefaultMarkedRoomExtraItems = new()
    {
        { "619cbf9e0a7c3a1a2731940a", 1 },
        { "59fb023c86f7746d0d4b423c", 2 },
        { "590c60fc86f77412b13fddcf", 4 },
        { "60b0f6c058e0b0481a09ad11", 6 },
        { "619cbf7d23893217ec30b689", 1 },
        { "59fafd4b86f7745ca07e1232", 3 },
        { "5d235bb686f77443f4331278", 3 },
        { "59fb042886f7746c5005a7b2", 2 },
        { "5c0a840b86f7742ffa4f2482", 1 },
        { "5b6d9ce188a4501afc1b2b25", 1 },
    };

    /// <summary>
    /// Single-entry default for the marked room item-group editor, with a weight of 0.2.
    /// </summary>
    private static Dictionary<MongoId, double> DefaultMarkedItemGroups = new()
    {
        { "5422acb9af1c889c16000029", 0.2 },
    };

    /// <summary>
    /// Single-entry default for the ref room item-group editor, with a weight of 0.1.
    /// </summary>
    private static Dictionary<MongoId, double> DefaultRefItemGroups = new()
    {
        { "57864a3d24597754843f8721", 0.1 },
    };

    /// <summary>
    /// The tree is built by hand, and sequence numbers run from 0 to 105 in source order,
    /// continuing through nested fragments. Blazor diffs by these numbers, so they must stay
    /// constant literals that are unique within each builder. Renumbering or computing them would
    /// make the renderer mismatch frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle sets the browser tab title from this child content.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Loot settings - Lots of Loot Redux")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<LotsofLootLayout>(4);
        // The nested RenderFragment lambdas capture this, so each render reads the current flags
        // and the current configService.EditablePresetHolder rather than values fixed when the
        // page was first built.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudPaper>(6);
            layout.AddComponentParameter(7, "Elevation", 0);
            layout.AddComponentParameter(8, "Class", "lotsofloot-hero spt-panel pa-5");
            layout.AddAttribute(9, "ChildContent", (RenderFragment)(hero =>
            {
                hero.OpenComponent<MudText>(10);
                hero.AddComponentParameter(11, "Typo", Typo.overline);
                hero.AddComponentParameter(12, "Class", "spt-kicker");
                hero.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Settings")));
                hero.CloseComponent();
                hero.AddMarkupContent(15, "\n        ");

                hero.OpenComponent<MudText>(16);
                hero.AddComponentParameter(17, "Typo", Typo.h3);
                hero.AddComponentParameter(18, "Class", "spt-title");
                hero.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "Loot")));
                hero.CloseComponent();
                hero.AddMarkupContent(21, "\n        ");

                hero.OpenComponent<MudText>(22);
                hero.AddComponentParameter(23, "Typo", Typo.body2);
                hero.AddComponentParameter(24, "Class", "spt-subtitle mt-2");
                hero.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, "Adjust map multipliers, special rooms, and loose-container behavior.")));
                hero.CloseComponent();
            }));
            layout.CloseComponent();
            layout.AddMarkupContent(27, "\n    ");

            layout.OpenComponent<SettingsFilterBar>(28);
            layout.AddComponentParameter(29, "Placeholder", "Filter locations and settings...");
            layout.AddAttribute(30, "ChildContent", (RenderFragment)(filter =>
            {
                filter.OpenComponent<MudExpansionPanels>(31);
                // MultiExpansion lets several panels stay open together; without it, opening one
                // panel would close the others and override the four flags that all start true.
                filter.AddComponentParameter(32, "MultiExpansion", true);
                filter.AddAttribute(33, "ChildContent", (RenderFragment)(panels =>
                {
                    // Location settings
                    panels.OpenComponent<MudExpansionPanel>(34);
                    // Expanded and ExpandedChanged form a hand-written two-way binding. Creating
                    // the callback with this as receiver makes the page re-render after the flag
                    // is updated.
                    panels.AddComponentParameter(35, "Expanded", locationsExpanded);
                    panels.AddComponentParameter(36, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => locationsExpanded = value));
                    panels.AddAttribute(37, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(38);
                        title.AddComponentParameter(39, "Text", "Location settings");
                        // Each panel title gets a key prefix. For the marked room and ref room
                        // panels, that prefix begins the Key of every editor inside the panel; for
                        // example, "Loot.MarkedRoom.ExtraItems" starts with "Loot.MarkedRoom.".
                        title.AddComponentParameter(40, "KeyPrefix", "Loot.Locations.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudGrid>(42);
                        content.AddAttribute(43, "ChildContent", (RenderFragment)(grid =>
                        {
                            // Added with no parameters, so this panel passes it no config values.
                            grid.OpenComponent<LootLocations>(44);
                            grid.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    panels.CloseComponent();
                    panels.AddMarkupContent(45, "\n\n            ");

                    // Marked room settings
                    panels.OpenComponent<MudExpansionPanel>(46);
                    panels.AddComponentParameter(47, "Expanded", markedRoomExpanded);
                    panels.AddComponentParameter(48, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => markedRoomExpanded = value));
                    panels.AddAttribute(49, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(50);
                        title.AddComponentParameter(51, "Text", "Marked room settings");
                        title.AddComponentParameter(52, "KeyPrefix", "Loot.MarkedRoom.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(53, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudGrid>(54);
                        content.AddAttribute(55, "ChildContent", (RenderFragment)(grid =>
                        {
                            // No Source parameter is passed here, unlike the two item-group
                            // editors below, so this editor keeps whatever Source it defaults to.
                            grid.OpenComponent<ConfigMongoIdDictionary>(56);
                            grid.AddComponentParameter(57, "Key", "Loot.MarkedRoom.ExtraItems");
                            grid.AddComponentParameter(58, "Label", "Extra marked room items");
                            grid.AddComponentParameter(59, "Tooltip", "Adds extra items to the marked room's loot pool, the higher the value the more probability an item has to spawn over others");
                            // OriginalValue comes from LotsofLootPresetConfig, while Value comes
                            // from the editable preset. Those are two separate paths through the
                            // service, which gives the editor both the loaded setting and the one
                            // being edited.
                            grid.AddComponentParameter(60, "OriginalValue", configService.LotsofLootPresetConfig.MarkedRoomConfig.ExtraItems);
                            grid.AddComponentParameter(61, "DefaultValue", DefaultMarkedRoomExtraItems);
                            grid.AddComponentParameter(62, "Value", configService.EditablePresetHolder.presetConfig.MarkedRoomConfig.ExtraItems);
                            // The callback replaces the whole ExtraItems dictionary on the
                            // editable preset. Because Value reads the same property on the next
                            // render, the editor and the holder stay in step even after the holder
                            // itself is swapped.
                            grid.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this, v => configService.EditablePresetHolder.presetConfig.MarkedRoomConfig.ExtraItems = v));
                            grid.CloseComponent();
                            grid.AddMarkupContent(64, "\n\n                    ");

                            grid.OpenComponent<ConfigMongoIdDictionary>(65);
                            // ItemGroups selects the item-group locale source for this editor, as
                            // it does for the ref room editor below.
                            grid.AddComponentParameter(66, "Source", ConfigMongoIdDictionary.LocaleSource.ItemGroups);
                            grid.AddComponentParameter(67, "Key", "Loot.MarkedRoom.ItemGroups");
                            grid.AddComponentParameter(68, "Label", "Marked room item groups");
                            grid.AddComponentParameter(69, "Tooltip", "Modifying this multiplies the chance for items of a particular group to spawn in the marked room");
                            grid.AddComponentParameter(70, "OriginalValue", configService.LotsofLootPresetConfig.MarkedRoomConfig.ItemGroups);
                            grid.AddComponentParameter(71, "DefaultValue", DefaultMarkedItemGroups);
                            grid.AddComponentParameter(72, "Value", configService.EditablePresetHolder.presetConfig.MarkedRoomConfig.ItemGroups);
                            // Same write-back pattern as above, this time replacing
                            // MarkedRoomConfig.ItemGroups on the editable preset.
                            grid.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this, v => configService.EditablePresetHolder.presetConfig.MarkedRoomConfig.ItemGroups = v));
                            grid.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    panels.CloseComponent();
                    panels.AddMarkupContent(74, "\n\n            ");

                    // Ref room settings
                    panels.OpenComponent<MudExpansionPanel>(75);
                    panels.AddComponentParameter(76, "Expanded", refRoomExpanded);
                    panels.AddComponentParameter(77, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => refRoomExpanded = value));
                    panels.AddAttribute(78, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(79);
                        title.AddComponentParameter(80, "Text", "Ref room settings");
                        title.AddComponentParameter(81, "KeyPrefix", "Loot.RefRoom.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(82, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudGrid>(83);
                        content.AddAttribute(84, "ChildContent", (RenderFragment)(grid =>
                        {
                            grid.OpenComponent<ConfigMongoIdDictionary>(85);
                            grid.AddComponentParameter(86, "Source", ConfigMongoIdDictionary.LocaleSource.ItemGroups);
                            grid.AddComponentParameter(87, "Key", "Loot.RefRoom.ItemGroups");
                            grid.AddComponentParameter(88, "Label", "Ref room item groups");
                            grid.AddComponentParameter(89, "Tooltip", "Modifying this multiplies the chance for items of a particular group to spawn in the Ref rooms");
                            // OriginalValue, DefaultValue and Value mirror the marked room
                            // item-group editor, but use RefRoomConfig and DefaultRefItemGroups.
                            grid.AddComponentParameter(90, "OriginalValue", configService.LotsofLootPresetConfig.RefRoomConfig.ItemGroups);
                            grid.AddComponentParameter(91, "DefaultValue", DefaultRefItemGroups);
                            grid.AddComponentParameter(92, "Value", configService.EditablePresetHolder.presetConfig.RefRoomConfig.ItemGroups);
                            // Replaces RefRoomConfig.ItemGroups on whichever editable preset
                            // holder is current when the callback runs.
                            grid.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this, v => configService.EditablePresetHolder.presetConfig.RefRoomConfig.ItemGroups = v));
                            grid.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    panels.CloseComponent();
                    panels.AddMarkupContent(94, "\n\n            ");

                    // Loose container loot
                    panels.OpenComponent<MudExpansionPanel>(95);
                    panels.AddComponentParameter(96, "Expanded", looseContainerExpanded);
                    panels.AddComponentParameter(97, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => looseContainerExpanded = value));
                    panels.AddAttribute(98, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(99);
                        title.AddComponentParameter(100, "Text", "Loose container loot");
                        title.AddComponentParameter(101, "KeyPrefix", "Loot.LooseContainer.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(102, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudGrid>(103);
                        content.AddAttribute(104, "ChildContent", (RenderFragment)(grid =>
                        {
                            // Added with no parameters, like LootLocations in the first panel.
                            grid.OpenComponent<LooseContainerLoot>(105);
                            grid.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    panels.CloseComponent();
                }));
                filter.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Subscribing here, after injection has completed, ties the page's lifetime to the service
    /// event; Dispose below removes the same handler.
    /// </summary>
    protected override void OnInitialized()
    {
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        // Removing the handler stops the service from keeping a reference to a disposed page and
        // from asking it to re-render.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // The event may be raised outside the renderer's synchronization context, and
        // StateHasChanged must run on it. InvokeAsync dispatches the call there, and the returned
        // task is not awaited.
        InvokeAsync(StateHasChanged);
    }
}
