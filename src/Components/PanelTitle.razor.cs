using LotsofLoot.Models.Config;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace LotsofLoot.Web.Components;

/// <summary>Panel heading with a live count of how many settings under it are unsaved.</summary>
public class PanelTitle : ComponentBase, IDisposable
{
    // Has to follow the holder, which the service can swap out wholesale on a preset switch.
    private EditablePresetHolder? currentHolder;

    [Inject] private ConfigService configService { get; set; } = null!;

    /// <summary>Heading text shown in the panel.</summary>
    [Parameter, EditorRequired] public required string Text { get; set; }

    /// <summary>Pending setting keys at or under a <c>Section.Property</c> prefix, matching the drawer's key format.</summary>
    [Parameter, EditorRequired] public required string KeyPrefix { get; set; }

    /// <summary>
    /// No holder means no pending changes, so the chip stays hidden. Read twice per render.
    /// </summary>
    private int ChangeCount => configService.EditablePresetHolder?.CountPendingChanges(KeyPrefix) ?? 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lotsofloot-panel-title");

        builder.OpenElement(2, "span");
        builder.AddContent(3, Text);
        builder.CloseElement();

        if (ChangeCount > 0)
        {
            builder.OpenComponent<MudChip<string>>(4);
            builder.AddComponentParameter(5, "Size", Size.Small);
            builder.AddComponentParameter(6, "Color", Color.Warning);
            builder.AddComponentParameter(7, "Variant", Variant.Outlined);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(9, ChangeCount);
                content.AddContent(10, " changed");
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Both subscriptions are undone in Dispose. Otherwise the service and holder would keep
        // calling into a disposed component.
        configService.EditablePresetHolderChanged += OnHolderChanged;
        AttachToHolder(configService.EditablePresetHolder);
    }

    public void Dispose()
    {
        configService.EditablePresetHolderChanged -= OnHolderChanged;
        // Only the current holder still has our handler, because AttachToHolder detaches each
        // earlier one.
        if (currentHolder is not null) currentHolder.PendingChangesUpdated -= Refresh;
    }

    private void OnHolderChanged()
    {
        AttachToHolder(configService.EditablePresetHolder);
        // A swapped-in holder can have a different count, so render even if it raises no event.
        Refresh();
    }

    private void AttachToHolder(EditablePresetHolder? holder)
    {
        // Detach before replacing so an old holder never keeps a handler. Re-attaching the same
        // holder still leaves one subscription.
        if (currentHolder is not null) currentHolder.PendingChangesUpdated -= Refresh;
        currentHolder = holder;
        if (currentHolder is not null) currentHolder.PendingChangesUpdated += Refresh;
    }

    // May run off the renderer's own thread, so marshal before rendering.
    private void Refresh() => InvokeAsync(StateHasChanged);
}
