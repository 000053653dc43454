/*
 * Renders a modal that asks for a preset name, validates it as the user types, and on confirmation
 * asks ConfigService to create a preset from the current editable config. The typed name and the
 * isSaving flag are the only state, and every render recomputes Validation from them to set the
 * field's error text and the confirm button's disabled state. Confirm and Cancel are reached from
 * the buttons, the backdrop and the Enter/Escape keys, and both report back through OpenChanged,
 * so the parent owns visibility. Success closes the dialog and then raises Created with the
 * trimmed name; failure raises Failed and leaves the dialog open.
 */
using LotsofLoot.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LotsofLoot.Web.Components;

/// <summary>Dialog that copies everything on screen into a new preset and switches to it.</summary>
public class NewPresetDialog : ComponentBase
{
    // The platform's own list of filename-hostile characters, plus '.' since it's kept out of the saved filename in any form. Built once so the
    // per-request validation just searches it.
    private static readonly char[] InvalidCharacters = [..Path.GetInvalidFileNameChars(), '.'];

    /// <summary>
    /// Holds the text exactly as typed, untrimmed; validation and creation both use the trimmed
    /// form, so "  Loot " is checked and saved as "Loot".
    /// </summary>
    private string name = string.Empty;
    /// <summary>
    /// True only while CreatePresetFrom is awaited; it disables both buttons and makes Cancel and
    /// Confirm return early, so a second request or a close can't interleave with the first.
    /// </summary>
    private bool isSaving;

    [Inject] private ConfigService configService { get; set; } = null!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Parameter] public EventCallback<string> Created { get; set; }
    [Parameter] public EventCallback<string> Failed { get; set; }

    /// <summary>Why the typed name can't be used, or null when it's fine. Doubles as the error-state indicator below.</summary>
    private string? Validation
    {
        get
        {
            var trimmed = name.Trim();
            // An empty name is not reported as an error, so a freshly opened dialog shows no red
            // field; the IsNullOrWhiteSpace check in the render keeps the confirm button disabled
            // instead.
            if (trimmed.Length == 0) return null;
            // The limit applies to the trimmed length, so exactly 48 characters passes and 49
            // fails.
            if (trimmed.Length > 48) return "Keep the name under 48 characters";
            if (trimmed.IndexOfAny(InvalidCharacters) >= 0) return "Letters, numbers, spaces, dashes and underscores only";
            // The existence check runs last, only for names that passed the local checks, and it
            // runs again on every read of this property, which happens several times per render.
            return configService.PresetExists(trimmed) ? $"A preset called '{trimmed}' already exists" : null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A closed dialog renders nothing, so the text field is absent from the tree until Open
        // becomes true.
        if (!Open) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lotsofloot-modal-scrim");
        // Clicking the backdrop goes through Cancel, which ignores the click while a save is in
        // flight.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "lotsofloot-modal spt-panel");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", "true");
        builder.AddAttribute(7, "aria-labelledby", "new-preset-heading");

        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.overline);
        builder.AddComponentParameter(10, "Class", "spt-kicker");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Presets")));
        builder.CloseComponent();
        builder.AddMarkupContent(13, " ");

        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.h6);
        builder.AddComponentParameter(16, "Id", "new-preset-heading");
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, "Copy to new preset")));
        builder.CloseComponent();
        builder.AddMarkupContent(19, " ");

        builder.OpenComponent<MudText>(20);
        builder.AddComponentParameter(21, "Typo", Typo.body2);
        builder.AddComponentParameter(22, "Class", "lotsofloot-option-description");
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(24,
            "Copies everything currently on screen, including unsaved changes, into a new preset and switches to it.")));
        builder.CloseComponent();
        builder.AddMarkupContent(25, " ");

        builder.OpenComponent<MudTextField<string>>(26);
        builder.AddComponentParameter(27, "Label", "Preset name");
        builder.AddComponentParameter(28, "Variant", Variant.Outlined);
        builder.AddComponentParameter(29, "Margin", Margin.Dense);
        builder.AddComponentParameter(30, "Immediate", true);
        builder.AddComponentParameter(31, "AutoFocus", true);
        builder.AddComponentParameter(32, "Error", Validation is not null);
        builder.AddComponentParameter(33, "ErrorText", Validation);
        builder.AddComponentParameter(34, "HelperText", "Saved as Presets/<name>.json");
        builder.AddComponentParameter(35, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddComponentParameter(36, "Value", name);
        // With Immediate set, this fires on each keystroke, so name and therefore Validation
        // update while typing rather than on blur.
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { name = value; }));
        builder.CloseComponent();
        builder.AddMarkupContent(38, " ");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "lotsofloot-modal-actions");

        builder.OpenComponent<MudButton>(41);
        builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(43, "Variant", Variant.Text);
        builder.AddComponentParameter(44, "Color", Color.Secondary);
        builder.AddComponentParameter(45, "Disabled", isSaving);
        builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "Cancel")));
        builder.CloseComponent();
        builder.AddMarkupContent(48, " ");

        builder.OpenComponent<MudButton>(49);
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddComponentParameter(51, "Variant", Variant.Filled);
        builder.AddComponentParameter(52, "Color", Color.Warning);
        builder.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.ContentCopy);
        // Whitespace-only names are blocked here, because Validation returns null for them.
        builder.AddComponentParameter(54, "Disabled", isSaving || Validation is not null || string.IsNullOrWhiteSpace(name));
        builder.AddComponentParameter(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, isSaving ? "Creating..." : "Create preset")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Opening fresh - never let a half-typed name from a cancelled attempt linger.
        if (!Open) name = string.Empty;
    }

    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        // Enter calls Confirm directly and bypasses the button's disabled state, which is why
        // Confirm repeats every guard itself.
        if (args.Key == "Enter") await Confirm();
        else if (args.Key == "Escape") await Cancel();
    }

    private async Task Cancel()
    {
        // Don't let a request already in flight fail later against a closed screen.
        if (isSaving) return;

        name = string.Empty;
        await OpenChanged.InvokeAsync(false);
    }

    private async Task Confirm()
    {
        var trimmed = name.Trim();
        if (isSaving || trimmed.Length == 0 || Validation is not null) return;

        isSaving = true;
        // Passes the live editable config, so edits not yet saved to the current preset go into
        // the new one.
        var created = await configService.CreatePresetFrom(trimmed, configService.EditablePresetHolder.presetConfig);
        isSaving = false;

        // On success the name is cleared and the dialog closed before Created fires, so the parent
        // handles the new preset with the dialog already closed; on failure nothing is cleared,
        // which lets the user retry or pick another name.
        if (created)
        {
            name = string.Empty;
            await OpenChanged.InvokeAsync(false);
            await Created.InvokeAsync(trimmed);
        }
        else
        {
            await Failed.InvokeAsync($"Could not create preset '{trimmed}', check the server log");
        }
    }
}
