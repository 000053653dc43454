/*
 * Holds a settings filter bar's filter text, its required child content and a placeholder
 * defaulting to "Filter settings...".
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace LotsofLoot.Web.Components;

public partial class SettingsFilterBar
{
    private string filterText;

    [Parameter]
    [EditorRequired]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "Filter settings...";
}
