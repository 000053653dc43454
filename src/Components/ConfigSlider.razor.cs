/*
 * Renders one numeric setting as a MudBlazor numeric field with its label, an optional warning and
 * tooltip, and an undo or reset button, and renders nothing when the cascaded filter text does not
 * match. Every edit, undo and reset goes through OnValueChanged. It updates the local Value,
 * notifies the parent through ValueChanged, and then adds or clears a pending change under Key in
 * the config service's editable preset holder. The component subscribes to the holder's change
 * event when initialized and unsubscribes on dispose, re-rendering whenever that event fires.
 */
using System.Numerics;
using LotsofLoot.Models.Web;
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LotsofLoot.Web.Components;

/// <summary>
/// The struct and INumber constraint lets MudNumericField edit the value directly, and lets
/// equality checks compare values rather than references.
/// </summary>
public class ConfigSlider<SliderType> : ComponentBase, IDisposable
    where SliderType : struct, INumber<SliderType>
{
    [Inject] private ConfigService configService { get; set; }

    [CascadingParameter(Name = "SettingsFilterText")]
    private string? FilterText { get; set; }

    [Parameter] public required string Key { get; set; }
    [Parameter] public required string Label { get; set; }
    [Parameter] public string? Tooltip { get; set; }
    [Parameter] public string? WarningText { get; set; }

    [Parameter] public required SliderType Value { get; set; }
    [Parameter] public EventCallback<SliderType> ValueChanged { get; set; }
    /// <summary>
    /// Baseline for deciding whether the option counts as changed and whether a pending change is
    /// recorded or cleared; it is separate from DefaultValue.
    /// </summary>
    [Parameter] public required SliderType OriginalValue { get; set; }
    [Parameter] public required SliderType DefaultValue { get; set; }
    [Parameter] public bool ShowUndo { get; set; } = true;
    [Parameter] public bool ShowDefault { get; set; } = true;

    [Parameter] public required SliderType Min { get; set; }
    [Parameter] public required SliderType Max { get; set; }
    [Parameter] public required SliderType Steps { get; set; }

    private bool MatchesFilter => SettingsFilter.Matches(FilterText, Label, Key, Tooltip);
    /// <summary>
    /// Compares against OriginalValue only, so a value that equals the default can still count as
    /// changed.
    /// </summary>
    private bool IsChanged => !EqualityComparer<SliderType>.Default.Equals(Value, OriginalValue);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning without emitting frames hides the option. The check runs on every render, so a
        // new FilterText cascade shows it again.
        if (!MatchesFilter)
            return;

        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        // Passing RenderOption as the MudItem's child content makes the editor render inside the
        // grid item.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderOption);
        builder.CloseComponent();
    }

    private void RenderOption(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the diff can match frames across renders.
        // Each conditional branch keeps its own range (9–10, 38–47, 48–57).
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "lotsofloot-option lotsofloot-option-number");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "lotsofloot-option-meta");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "lotsofloot-option-title-row");
        if (!string.IsNullOrEmpty(WarningText))
        {
            builder.OpenComponent<ConfigWarning>(9);
            builder.AddComponentParameter(10, "Text", WarningText);
            builder.CloseComponent();
        }
        builder.OpenComponent<MudTooltip>(11);
        builder.AddComponentParameter(12, "Text", Tooltip);
        builder.AddComponentParameter(13, "Color", Color.Info);
        builder.AddComponentParameter(14, "Arrow", true);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderTitle);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(21, "\n                ");
        builder.AddMarkupContent(22, "<span class=\"lotsofloot-kind lotsofloot-kind-number\">Number</span>");
        builder.CloseElement();

        builder.AddMarkupContent(23, "\n\n            ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "lotsofloot-option-editor");

        builder.OpenComponent<MudNumericField<SliderType>>(26);
        builder.AddComponentParameter(27, "Value", Value);
        builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<SliderType>(this, OnValueChanged));
        builder.AddComponentParameter(29, "Min", Min);
        builder.AddComponentParameter(30, "Max", Max);
        builder.AddComponentParameter(31, "Step", Steps);
        builder.AddComponentParameter(32, "Variant", Variant.Outlined);
        builder.AddComponentParameter(33, "Margin", Margin.Dense);
        builder.AddComponentParameter(34, "Class", "lotsofloot-number-input");
        builder.CloseComponent();

        builder.AddMarkupContent(35, "\n                ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "lotsofloot-option-actions");
        // Undo takes precedence over reset. Example: with Original 5 and Default 10, a Value of 7
        // shows undo, a Value of 5 shows reset, and a Value of 10 with Original 10 shows neither.
        // With ShowUndo false, a changed value falls through to the reset check.
        if (ShowUndo && IsChanged)
        {
            builder.OpenComponent<MudTooltip>(38);
            builder.AddComponentParameter(39, "Text", "Undo change");
            builder.AddAttribute(40, "ChildContent", (RenderFragment)RenderUndoButton);
            builder.CloseComponent();
        }
        else if (ShowDefault && !EqualityComparer<SliderType>.Default.Equals(Value, DefaultValue))
        {
            builder.OpenComponent<MudTooltip>(48);
            builder.AddComponentParameter(49, "Text", "Reset to default");
            builder.AddAttribute(50, "ChildContent", (RenderFragment)RenderDefaultButton);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Typo", Typo.button);
        builder.AddComponentParameter(18, "Class", "lotsofloot-option-title");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(20, Label)));
        builder.CloseComponent();
    }

    private void RenderUndoButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(41);
        builder.AddComponentParameter(42, "Icon", Icons.Material.Filled.Undo);
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
        builder.AddComponentParameter(44, "Variant", Variant.Outlined);
        builder.AddComponentParameter(45, "Color", Color.Secondary);
        builder.AddComponentParameter(46, "Size", Size.Small);
        builder.AddComponentParameter(47, "aria-label", "Undo change");
        builder.CloseComponent();
    }

    private void RenderDefaultButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(51);
        builder.AddComponentParameter(52, "Icon", Icons.Material.Filled.RestartAlt);
        builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDefault));
        builder.AddComponentParameter(54, "Variant", Variant.Outlined);
        builder.AddComponentParameter(55, "Color", Color.Secondary);
        builder.AddComponentParameter(56, "Size", Size.Small);
        builder.AddComponentParameter(57, "aria-label", "Reset to default");
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The subscription holds this component in the service's event list until Dispose removes
        // it, so the two calls must stay paired.
        configService.EditablePresetHolderChanged += OnHolderChanged;
    }

    public void Dispose()
    {
        configService.EditablePresetHolderChanged -= OnHolderChanged;
    }

    private void OnHolderChanged()
    {
        // InvokeAsync moves the re-render onto the component's dispatcher, which keeps it valid
        // from whichever thread raises the event. Re-rendering recomputes the filter and the undo
        // or reset buttons.
        InvokeAsync(StateHasChanged);
    }

    private async Task OnValueChanged(SliderType newValue)
    {
        // Assigning Value locally updates the field and the buttons even when the parent does not
        // bind ValueChanged.
        Value = newValue;

        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(newValue);
        }

        // Landing back on OriginalValue clears the pending entry. Any other value registers or
        // refreshes it, with Undo as the callback the holder can use to revert this option.
        if (newValue.Equals(OriginalValue))
            configService.EditablePresetHolder.RemovePendingChange(Key);
        else
            configService.EditablePresetHolder.AddPendingChange(Key, Label, Undo);
    }

    /// <summary>
    /// Going through OnValueChanged notifies the parent and, because the new value equals
    /// OriginalValue, removes the pending change.
    /// </summary>
    private Task Undo() => OnValueChanged(OriginalValue);

    /// <summary>
    /// Resetting records a pending change unless DefaultValue equals OriginalValue, in which case
    /// the entry is removed instead.
    /// </summary>
    private Task SetDefault() => OnValueChanged(DefaultValue);
}
