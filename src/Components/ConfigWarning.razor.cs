/*
 * Blazor component with one required Text parameter, enforced through EditorRequired.
 */
using Microsoft.AspNetCore.Components;

namespace LotsofLoot.Web.Components;

public partial class ConfigWarning : ComponentBase
{
    [Parameter, EditorRequired] public required string Text { get; set; }
}
