/*
 * Builds a settings page by hand-writing the Blazor render tree. The page holds three editors,
 * each a dictionary from MongoId to a double multiplier, and each is bound to the editable preset
 * held by the injected ConfigService. Every editor receives three inputs: the loaded preset's
 * dictionary as OriginalValue, a static default table, and the editable preset's current
 * dictionary as Value. Its ValueChanged callback writes the edited dictionary straight back onto
 * the editable preset. The component subscribes to the service's holder-changed event when it is
 * initialized, re-renders each time that event fires, and unsubscribes on disposal.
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

/// <summary>
///     Loot pool and static container spawn tweaks.
/// </summary>
[Layout(typeof(BaseMudBlazorLayout))]
[Route("/lotsofloot/settings/pools")]
public class Pools : ComponentBase, IDisposable
{
    /// <summary>
    /// Default for the relative-probability editor: one id mapped to 2.0. Because the field is
    /// static, every instance of the page passes this same dictionary object as DefaultValue.
    /// </summary>
    private static readonly Dictionary<MongoId, double> DefaultRelativeProbabilityInPool = new() { { "57347ca924597744596b4e71", 2.0d } };

    /// <summary>
    /// Default for the pool-probability editor: one id mapped to 1.0.
    /// </summary>
    private static readonly Dictionary<MongoId, double> DefaultProbabilityOfPool = new() { { "5c0530ee86f774697952d952", 1.0d } };

    /// <summary>
    /// Each string is converted to a MongoId and paired with 1.0. The container tooltip describes
    /// 1.0 as leaving the container untouched. ToDictionary throws on duplicate keys, so a repeated
    /// id in this list would make the type fail to initialize.
    /// </summary>
    private static readonly Dictionary<MongoId, double> DefaultContainers = new[]
    {
        "578f8778245977358849a9b5",
        "578f8782245977354405a1e3",
        "578f879c24597735401e6bc6",
        "578f87a3245977356274f2cb",
        "578f87b7245977356274f2cd",
        "5909d24f86f77466f56e6855",
        "5909d36d86f774660f0bb900",
        "5909d45286f77465a8136dc6",
        "5909d4c186f7746ad34e805a",
        "5909d50c86f774659e6aaebe",
        "5909d5ef86f77467974efbd8",
        "5909d76c86f77471e53d2adf",
        "5909d7cf86f77470ee57d75a",
        "5909d89086f77472591234a0",
        "5909e4b686f7747f5b744fa4",
        "59139c2186f77411564f8e42",
        "5914944186f774189e5e76c2",
        "5937ef2b86f77408a47244b3",
        "59387ac686f77401442ddd61",
        "5ad74cf586f774391278f6f0",
        "5c052cea86f7746b2101e8d8",
        "5d07b91b86f7745a077a9432",
        "5d6d2b5486f774785c2ba8ea",
        "5d6d2bb386f774785b07a77a",
        "5d6fd13186f77424ad2a8c69",
        "5d6fd45b86f774317075ed43",
        "5d6fe50986f77449d97f7463",
        "61a89e5445a2672acf66c877",
        "61aa1e9a32a4743c3453d2cf",
        "61aa1ead84ea0800645777fd",
        "578f87ad245977356274f2cc",
    }.ToDictionary(id => new MongoId(id), _ => 1.0d);

    /// <summary>
    /// Both panels start open. The ExpandedChanged callbacks keep these flags current, so a
    /// re-render caused by a holder change keeps whatever the user last opened or closed.
    /// </summary>
    private bool poolsExpanded = true;
    private bool containersExpanded = true;

    /// <summary>
    /// The framework injects this before OnInitialized runs; the null! initializer only silences
    /// the nullable warning.
    /// </summary>
    [Inject]
    private ConfigService configService { get; set; } = null!;

    protected override void OnInitialized()
    {
        // This subscription is paired with the removal in Dispose. Without that pairing, the
        // service would keep calling back into a page that has already been torn down.
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        // Uses the same method group as the subscription, so exactly the handler added in
        // OnInitialized is removed.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // The event may be raised from outside the renderer's context, so the re-render is queued
        // through InvokeAsync. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sequence numbers run from 0 to 79 in source order, including inside the nested fragments.
    /// The renderer uses them to diff one render against the next, so they must stay constant
    /// literals, and a new element needs a number that no other element uses.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Sets the browser tab title through PageTitle's child content.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Pool settings - Lots of Loot Redux")));
        builder.CloseComponent();
        // Plain whitespace markup between the title and the layout, as Razor would emit it.
        builder.AddMarkupContent(3, "\n\n");

        // Everything below this line is child content of LotsofLootLayout, which is closed at the
        // end of the method.
        builder.OpenComponent<LotsofLootLayout>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(layout =>
        {
            // Header panel with elevation 0, holding a kicker, a heading and a subtitle.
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
                hero.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "Pools & Containers")));
                hero.CloseComponent();
                hero.AddMarkupContent(21, "\n        ");

                hero.OpenComponent<MudText>(22);
                hero.AddComponentParameter(23, "Typo", Typo.body2);
                hero.AddComponentParameter(24, "Class", "spt-subtitle mt-2");
                hero.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, "Bias individual items inside their loose loot pools and change how often static containers spawn loot.")));
                hero.CloseComponent();
            }));
            layout.CloseComponent();
            layout.AddMarkupContent(27, "\n\n    ");

            // The filter bar is given a placeholder, and the expansion panels become its child
            // content.
            layout.OpenComponent<SettingsFilterBar>(28);
            layout.AddComponentParameter(29, "Placeholder", "Filter settings...");
            layout.AddAttribute(30, "ChildContent", (RenderFragment)(filter =>
            {
                filter.OpenComponent<MudExpansionPanels>(31);
                // MultiExpansion lets both panels be open at once, which matches both flags
                // defaulting to true.
                filter.AddComponentParameter(32, "MultiExpansion", true);
                filter.AddAttribute(33, "ChildContent", (RenderFragment)(panels =>
                {
                    panels.OpenComponent<MudExpansionPanel>(34);
                    panels.AddComponentParameter(35, "Expanded", poolsExpanded);
                    // This callback, together with the Expanded parameter above, forms a two-way
                    // binding. Without it, poolsExpanded would push the panel back to its initial
                    // state on every render.
                    panels.AddComponentParameter(36, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => poolsExpanded = value));
                    panels.AddAttribute(37, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(38);
                        title.AddComponentParameter(39, "Text", "Loose loot pools");
                        // This prefix is the leading part of both editor keys inside this panel.
                        // If those keys are renamed, the prefix has to change with them.
                        title.AddComponentParameter(40, "KeyPrefix", "Pools.LooseLoot.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(41, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenComponent<MudGrid>(42);
                        panel.AddAttribute(43, "ChildContent", (RenderFragment)(grid =>
                        {
                            grid.OpenComponent<ConfigMongoIdDictionary>(44);
                            grid.AddComponentParameter(45, "Key", "Pools.LooseLoot.ChangeRelativeProbabilityInPool");
                            grid.AddComponentParameter(46, "Label", "Relative probability in pool");
                            grid.AddComponentParameter(47, "Tooltip", "Multiplies an item's relative probability inside the pool it already belongs to, making it more likely to be picked over the other items in that same pool");
                            // OriginalValue comes from the LotsofLootPresetConfig property, while
                            // Value comes from the editable holder's presetConfig. The editor
                            // receives both the loaded copy and the working copy.
                            grid.AddComponentParameter(48, "OriginalValue", configService.LotsofLootPresetConfig.ChangeRelativeProbabilityInPool);
                            grid.AddComponentParameter(49, "DefaultValue", DefaultRelativeProbabilityInPool);
                            grid.AddComponentParameter(50, "Value", configService.EditablePresetHolder.presetConfig.ChangeRelativeProbabilityInPool);
                            // Assigns the whole dictionary handed back by the editor to the preset
                            // property, replacing the previous reference rather than merging into
                            // it.
                            grid.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this,
                                value => configService.EditablePresetHolder.presetConfig.ChangeRelativeProbabilityInPool = value));
                            grid.CloseComponent();
                            grid.AddMarkupContent(52, "\n\n                    ");

                            grid.OpenComponent<ConfigMongoIdDictionary>(53);
                            // The key follows the same "Pools.LooseLoot." prefix that the panel
                            // title uses.
                            grid.AddComponentParameter(54, "Key", "Pools.LooseLoot.ChangeProbabilityOfPool");
                            grid.AddComponentParameter(55, "Label", "Probability of pool");
                            grid.AddComponentParameter(56, "Tooltip", "Multiplies the chance that the spawnpoint pool containing this item is rolled at all");
                            grid.AddComponentParameter(57, "OriginalValue", configService.LotsofLootPresetConfig.ChangeProbabilityOfPool);
                            grid.AddComponentParameter(58, "DefaultValue", DefaultProbabilityOfPool);
                            grid.AddComponentParameter(59, "Value", configService.EditablePresetHolder.presetConfig.ChangeProbabilityOfPool);
                            // Writes the edited pool-probability dictionary back onto the editable
                            // preset, in the same way as the relative-probability editor.
                            grid.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this,
                                value => configService.EditablePresetHolder.presetConfig.ChangeProbabilityOfPool = value));
                            grid.CloseComponent();
                        }));
                        panel.CloseComponent();
                    }));
                    panels.CloseComponent();
                    panels.AddMarkupContent(61, "\n\n            ");

                    panels.OpenComponent<MudExpansionPanel>(62);
                    panels.AddComponentParameter(63, "Expanded", containersExpanded);
                    // This is the same two-way binding as the pools panel, but it drives
                    // containersExpanded.
                    panels.AddComponentParameter(64, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => containersExpanded = value));
                    panels.AddAttribute(65, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<PanelTitle>(66);
                        title.AddComponentParameter(67, "Text", "Static containers");
                        // This prefix matches the single FillChance key in this panel.
                        title.AddComponentParameter(68, "KeyPrefix", "Pools.Containers.");
                        title.CloseComponent();
                    }));
                    panels.AddAttribute(69, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenComponent<MudGrid>(70);
                        panel.AddAttribute(71, "ChildContent", (RenderFragment)(grid =>
                        {
                            grid.OpenComponent<ConfigMongoIdDictionary>(72);
                            grid.AddComponentParameter(73, "Key", "Pools.Containers.FillChance");
                            grid.AddComponentParameter(74, "Label", "Container fill chance");
                            // According to the tooltip, a value of 0 always fills the container
                            // and 1 leaves it unchanged. Every entry in DefaultContainers uses
                            // 1.0.
                            grid.AddComponentParameter(75, "Tooltip", "Relative chance multiplier that no items spawn in this container. 0 means items every time, 1 leaves the container untouched");
                            // The editor is labeled as a fill chance, but both the original and
                            // the working values come from the Containers dictionary.
                            grid.AddComponentParameter(76, "OriginalValue", configService.LotsofLootPresetConfig.Containers);
                            grid.AddComponentParameter(77, "DefaultValue", DefaultContainers);
                            grid.AddComponentParameter(78, "Value", configService.EditablePresetHolder.presetConfig.Containers);
                            // Replaces the editable preset's Containers dictionary with the one
                            // returned by the editor.
                            grid.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<Dictionary<MongoId, double>>(this,
                                value => configService.EditablePresetHolder.presetConfig.Containers = value));
                            grid.CloseComponent();
                        }));
                        panel.CloseComponent();
                    }));
                    panels.CloseComponent();
                }));
                filter.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        // Closes the LotsofLootLayout opened above. Each OpenComponent must be matched by a
        // CloseComponent on the same builder, or the render tree is malformed.
        builder.CloseComponent();
    }
}
