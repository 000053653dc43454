/*
 * Builds the app's top toolbar by hand on a Blazor render tree. Navigation buttons and dropdown
 * menus sit on the left. An unsaved-changes chip, Reload and Save sit on the right. A
 * PendingChangesDrawer is bound to drawerOpen. The pending count is read again from
 * ConfigService's current EditablePresetHolder on every render. OnInitialized subscribes to holder
 * swaps and to the current holder's updates, both of which trigger a rerender, and Dispose removes
 * both subscriptions. Save and Reload delegate to ConfigService and report the outcome through a
 * snackbar.
 */
using LotsofLoot.Models.Config;
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using LotsofLoot.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SPTarkov.DI.Annotations;

namespace LotsofLoot.Web.Shared;

public class Appbar : ComponentBase, IDisposable
{
    [Inject]
    private ISnackbar Snackbar { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private ConfigService ConfigService { get; set; }

    [Parameter]
    [EditorRequired]
    public required IReadOnlyList<NavItem> MenuItems { get; set; }

    /// <summary>
    /// True only while SavePendingChanges is awaited; it disables both buttons and changes the Save
    /// label to "Saving...".
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Set by the chip click and by the drawer's OpenChanged callback, and cleared after a
    /// successful save.
    /// </summary>
    private bool drawerOpen;
    /// <summary>
    /// The holder whose PendingChangesUpdated event this component is subscribed to, kept so that
    /// exact instance can be unsubscribed after ConfigService has moved on to another one.
    /// </summary>
    private EditablePresetHolder currentHolder;

    /// <summary>
    /// A null holder counts as 0, which hides the chip and disables Save. This is evaluated on
    /// every access, so GetPendingChanges runs several times per render.
    /// </summary>
    private int PendingChangeCount => ConfigService.EditablePresetHolder?.GetPendingChanges().Count ?? 0;

    private bool HasPendingChanges => PendingChangeCount > 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed per call site, so a loop reuses the same number on each
        // pass. The renderer diffs by these numbers, so a call site must never change its number
        // or share one with different content.
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(4, "Class", "lotsofloot-toolbar");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudStack>(6);
            toolbar.AddComponentParameter(7, "Row", true);
            toolbar.AddComponentParameter(8, "AlignItems", AlignItems.Center);
            toolbar.AddComponentParameter(9, "Spacing", 1);
            toolbar.AddComponentParameter(10, "Class", "lotsofloot-nav");
            // The method group becomes a RenderFragment that runs only when the inner MudStack
            // renders its child content.
            toolbar.AddAttribute(11, "ChildContent", (RenderFragment)BuildNavigation);
            toolbar.CloseComponent();

            toolbar.AddMarkupContent(32, "\n\n    ");

            toolbar.OpenComponent<MudStack>(33);
            toolbar.AddComponentParameter(34, "Row", true);
            toolbar.AddComponentParameter(35, "AlignItems", AlignItems.Center);
            toolbar.AddComponentParameter(36, "Spacing", 2);
            toolbar.AddComponentParameter(37, "Class", "lotsofloot-actions");
            toolbar.AddAttribute(38, "ChildContent", (RenderFragment)BuildActions);
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(63, "\n\n");

        builder.OpenComponent<PendingChangesDrawer>(64);
        builder.AddComponentParameter(65, "Open", drawerOpen);
        // Two-way binding: when the drawer closes itself, the new value is stored so the next
        // render passes it back in.
        builder.AddComponentParameter(66, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { drawerOpen = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Items without children become a plain link button. Items with children become a dropdown
    /// with one entry per child, and only that one level is rendered. Both get the active class
    /// when their BasePage matches the current URL.
    /// </summary>
    private void BuildNavigation(RenderTreeBuilder builder)
    {
        foreach (var item in MenuItems)
        {
            if (item.Children.Count == 0)
            {
                builder.OpenComponent<MudButton>(12);
                builder.AddComponentParameter(13, "Class", GetActiveClass(item.BasePage));
                builder.AddComponentParameter(14, "Href", item.Href);
                builder.AddComponentParameter(15, "Variant", Variant.Text);
                builder.AddComponentParameter(16, "Color", Color.Inherit);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, item.Title)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudMenu>(19);
                builder.AddComponentParameter(20, "Class", GetActiveClass(item.BasePage));
                builder.AddComponentParameter(21, "Label", item.Title);
                builder.AddComponentParameter(22, "Variant", Variant.Text);
                builder.AddComponentParameter(23, "Color", Color.Inherit);
                builder.AddComponentParameter(24, "EndIcon", Icons.Material.Filled.KeyboardArrowDown);
                builder.AddComponentParameter(25, "AnchorOrigin", Origin.BottomCenter);
                builder.AddComponentParameter(26, "TransformOrigin", Origin.TopCenter);
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(menu =>
                {
                    foreach (var child in item.Children)
                    {
                        menu.OpenComponent<MudMenuItem>(28);
                        menu.AddComponentParameter(29, "Href", child.Href);
                        menu.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, child.Title)));
                        menu.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
        }
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        if (HasPendingChanges)
        {
            // For example, three pending changes render "3 unsaved", and clicking the chip opens
            // the drawer.
            builder.OpenComponent<MudChip<string>>(39);
            builder.AddComponentParameter(40, "Size", Size.Small);
            builder.AddComponentParameter(41, "Color", Color.Warning);
            builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { drawerOpen = true; }));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(44, PendingChangeCount);
                content.AddMarkupContent(45, " unsaved\n            ");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudButton>(46);
        builder.AddComponentParameter(47, "Variant", Variant.Outlined);
        builder.AddComponentParameter(48, "Color", Color.Secondary);
        builder.AddComponentParameter(49, "StartIcon", Icons.Material.Filled.Refresh);
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReloadClicked));
        builder.AddComponentParameter(51, "Disabled", isSaving);
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(content => content.AddContent(53, "Reload")));
        builder.CloseComponent();

        builder.AddMarkupContent(54, "\n        ");

        builder.OpenComponent<MudButton>(55);
        builder.AddComponentParameter(56, "Variant", Variant.Filled);
        builder.AddComponentParameter(57, "Color", Color.Warning);
        builder.AddComponentParameter(58, "StartIcon", Icons.Material.Filled.Save);
        builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
        // Save needs at least one pending change and no save already running.
        builder.AddComponentParameter(60, "Disabled", isSaving || !HasPendingChanges);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(content => content.AddContent(62, isSaving ? "Saving..." : "Save")));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Re-subscribe the view to pending change updates whenever the holder is swapped out.
        ConfigService.EditablePresetHolderChanged += OnHolderChanged;
        // Attaches to the holder present at startup; later swaps arrive through the event
        // subscribed above.
        AttachToHolder(ConfigService.EditablePresetHolder);
    }

    private void OnHolderChanged()
    {
        // Moves the subscription to the new holder before rerendering, so the next render reads
        // that holder's count.
        AttachToHolder(ConfigService.EditablePresetHolder);
        // InvokeAsync marshals the rerender onto the component's dispatcher, since the event may
        // be raised from another thread.
        InvokeAsync(StateHasChanged);
    }

    private void AttachToHolder(EditablePresetHolder holder)
    {
        // Detaches from the previous holder so a replaced holder no longer rerenders this
        // component or keeps a reference to it.
        if (currentHolder != null)
        {
            currentHolder.PendingChangesUpdated -= Refresh;
        }

        currentHolder = holder;

        if (currentHolder != null)
        {
            currentHolder.PendingChangesUpdated += Refresh;
        }
    }

    private void Refresh()
    {
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        ConfigService.EditablePresetHolderChanged -= OnHolderChanged;

        if (currentHolder != null)
        {
            currentHolder.PendingChangesUpdated -= Refresh;
        }
    }

    private async Task OnReloadClicked()
    {
        // The count is read before ReloadConfig, so the message reports what existed before the
        // reload. For example, 1 gives "discarding 1 unsaved change" and 3 gives "discarding 3
        // unsaved changes".
        var discarded = PendingChangeCount;

        await ConfigService.ReloadConfig();

        Snackbar.Add(discarded == 0
            ? "Reloaded from the saved preset"
            : $"Reloaded, discarding {discarded} unsaved change{(discarded == 1 ? string.Empty : "s")}",
            Severity.Info
        );

        await InvokeAsync(StateHasChanged);
    }

    private async Task OnSaveClicked()
    {
        // Captured before saving so the success message can name how many changes went out.
        var saved = PendingChangeCount;

        isSaving = true;
        // Renders before the await so the buttons show as disabled and "Saving..." while the save
        // runs.
        await InvokeAsync(StateHasChanged);

        try
        {
            await ConfigService.SavePendingChanges();

            drawerOpen = false;
            Snackbar.Add($"Saved {saved} change{(saved == 1 ? string.Empty : "s")} to preset '{ConfigService.CurrentlyLoadedPreset}'", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Could not save the preset: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on success and on failure, so the buttons are always re-enabled.
            isSaving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private string GetActiveClass(BasePage page)
    {
        if (page != GetBasePage())
        {
            return string.Empty;
        }

        return "lotsofloot-nav-active";
    }

    private BasePage GetBasePage()
    {
        // The path is made relative to the app base, so "lotsofloot/settings/x" maps to Settings.
        // Home needs an exact, case-sensitive "lotsofloot" or "lotsofloot/", so anything else,
        // including an added query string, falls through to None.
        var relativePath = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);

        if (relativePath == "lotsofloot" || relativePath == "lotsofloot/")
        {
            return BasePage.Home;
        }

        // The prefix match ignores case and also accepts any longer path that starts with this
        // text.
        if (relativePath.StartsWith("lotsofloot/settings", StringComparison.OrdinalIgnoreCase))
        {
            return BasePage.Settings;
        }

        return BasePage.None;
    }
}
