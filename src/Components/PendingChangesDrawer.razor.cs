/*
 * Renders an aside that stays in the markup and opens through a CSS class, shows a backdrop only
 * while open, and lists the editable holder's pending changes, each with a revert button. It
 * follows whichever holder ConfigService currently exposes: OnInitialized subscribes to the
 * service's swap event and attaches to the current holder, each swap moves the subscription to the
 * new holder, and Dispose detaches from both. Any pending-change notification or swap triggers a
 * re-render, and the list is rebuilt from the holder on every render, so the component keeps no
 * copy of the changes.
 */
using System.Collections.Generic;
using System.Linq;
using LotsofLoot.Models.Config;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LotsofLoot.Web.Components;

/// <summary>Side drawer listing unsaved settings, each individually revertable back to the loaded preset.</summary>
public class PendingChangesDrawer : ComponentBase, IDisposable
{
    // Subscribed separately from ConfigService because the holder gets swapped out wholesale on a preset switch, and the event has to follow the
    // new holder.
    private EditablePresetHolder? currentHolder;

    [Inject] private ConfigService configService { get; set; } = null!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>Settings that differ from the loaded preset, as <c>Section.Property</c> keys, sorted. Empty outside an editing session.</summary>
    private List<PendingChange> Changes => configService.EditablePresetHolder?.GetPendingChanges()
                                            .OrderBy(change => change.Key, StringComparer.Ordinal)
                                            .ToList() ?? [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Open)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "lotsofloot-drawer-scrim");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();
        }

        builder.OpenElement(3, "aside");
        // The drawer stays in the markup when closed and only its class changes, so styling can
        // animate the transition; aria-hidden keeps a closed drawer away from assistive
        // technology.
        builder.AddAttribute(4, "class", Open ? "lotsofloot-drawer lotsofloot-drawer-open" : "lotsofloot-drawer");
        builder.AddAttribute(5, "aria-hidden", Open ? "false" : "true");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "lotsofloot-drawer-inner");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "lotsofloot-drawer-head");

        builder.OpenElement(10, "div");
        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "Typo", Typo.overline);
        builder.AddComponentParameter(13, "Class", "spt-kicker");
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, "Unsaved")));
        builder.CloseComponent();
        builder.AddMarkupContent(16, " ");
        builder.OpenComponent<MudText>(17);
        builder.AddComponentParameter(18, "Typo", Typo.h6);
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(content => content.AddContent(20, "Pending changes")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");

        builder.OpenComponent<MudIconButton>(22);
        builder.AddComponentParameter(23, "Icon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(24, "Size", Size.Small);
        builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseComponent();

        builder.CloseElement();

        // Read once because the property queries the holder and sorts again on every access;
        // ordinal sorting puts "Loot.Z" before "Loot.a", since uppercase code points come first.
        var changes = Changes;
        // This branch also covers the case with no holder at all, because the property falls back
        // to an empty list.
        if (changes.Count == 0)
        {
            builder.AddMarkupContent(26, "<p class=\"lotsofloot-drawer-empty\">Nothing to save. Every setting matches the loaded preset.</p>");
        }
        else
        {
            builder.OpenElement(27, "ul");
            builder.AddAttribute(28, "class", "lotsofloot-drawer-list");

            foreach (var change in changes)
            {
                builder.OpenElement(29, "li");

                builder.OpenElement(30, "div");
                builder.OpenElement(31, "strong");
                builder.AddContent(32, change.Label);
                builder.CloseElement();
                builder.AddMarkupContent(33, " ");
                builder.OpenElement(34, "span");
                builder.AddContent(35, change.Key);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(36, " ");

                builder.OpenComponent<MudIconButton>(37);
                builder.AddComponentParameter(38, "Icon", Icons.Material.Filled.Undo);
                builder.AddComponentParameter(39, "Size", Size.Small);
                builder.AddComponentParameter(40, "Color", Color.Secondary);
                builder.AddComponentParameter(41, "Title", "Revert this setting");
                // Each foreach iteration has its own change variable, so every button's lambda
                // reverts the entry it was rendered next to.
                builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revert(change)));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        configService.EditablePresetHolderChanged += OnHolderChanged;
        AttachToHolder(configService.EditablePresetHolder);
    }

    public void Dispose()
    {
        // Detaching from both the service and the held holder means neither keeps a reference to
        // this component after it leaves the page.
        configService.EditablePresetHolderChanged -= OnHolderChanged;
        if (currentHolder is not null) currentHolder.PendingChangesUpdated -= Refresh;
    }

    private void OnHolderChanged()
    {
        AttachToHolder(configService.EditablePresetHolder);
        Refresh();
    }

    private void AttachToHolder(EditablePresetHolder? holder)
    {
        // Detaching before the swap stops a replaced holder from triggering renders here; the null
        // checks cover the service having no holder.
        if (currentHolder is not null) currentHolder.PendingChangesUpdated -= Refresh;
        currentHolder = holder;
        if (currentHolder is not null) currentHolder.PendingChangesUpdated += Refresh;
    }

    // May run off the renderer's own thread, so marshal before rendering.
    private void Refresh() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Only asks the parent to close; Open itself changes when the parent passes the new value
    /// back.
    /// </summary>
    private Task Close() => OpenChanged.InvokeAsync(false);

    private async Task Revert(PendingChange change)
    {
        await change.Revert();

        // Re-renders right after the revert, so the list refreshes even if the holder raises no
        // PendingChangesUpdated for it.
        await InvokeAsync(StateHasChanged);
    }
}
