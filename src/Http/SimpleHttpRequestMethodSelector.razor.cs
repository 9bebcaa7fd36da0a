/*
 * Renders a colour-coded MudSelect of HTTP methods with two-way binding through SelectedMethod and
 * SelectedMethodChanged. BuildRenderTree passes the stored method to the select. When the user
 * picks a method, the component stores it and forwards it to the parent, and SetMethod does the
 * same from code. Each option is tinted by its method, and a hover tracked in _active raises that
 * option's background opacity. GetColor, GetBackgroundColor and IsFocused compute these styles on
 * every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvelia.Components.Http;

public class SimpleHttpRequestMethodSelector : ComponentBase
{
    [Parameter]
    public bool AllowNone { get; set; }

    [Parameter]
    public string Label { get; set; } = "Method";

    [Parameter]
    public string Placeholder { get; set; } = "";

    [Parameter]
    public Variant Variant { get; set; }

    private string selectedMethod;

    [Parameter]
    public string SelectedMethod
    {
        get => selectedMethod;
        set
        {
            if (selectedMethod != value)
            {
                selectedMethod = value;
                StateHasChanged();
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Clearable", true);
        // Required is the inverse of AllowNone, which also decides whether a blank None option is
        // offered.
        builder.AddComponentParameter(3, "Required", !AllowNone);
        builder.AddComponentParameter(4, "Label", Label);
        builder.AddComponentParameter(5, "Placeholder", Placeholder);
        builder.AddComponentParameter(6, "Variant", Variant);
        builder.AddComponentParameter(7, "Value", selectedMethod);
        // Storing the choice locally before notifying the parent keeps the select's Value and text
        // colour current even when the parent does not bind the value back.
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, async s =>
        {
            selectedMethod = s;
            await SelectedMethodChanged.InvokeAsync(s);
        }));
        // The select's text colour follows the chosen method, and an empty selection falls back to
        // the palette surface colour.
        builder.AddComponentParameter(9, "Style", "color:" + GetColor(selectedMethod) + ";width:140px;");
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content =>
        {
            // The None option reports a null value, so picking it sends null to
            // SelectedMethodChanged.
            if (AllowNone)
            {
                RenderMethodItem(content, 11, "", null, "None");
            }

            foreach (var method in methods)
            {
                // Every method reuses sequences 18 to 24, and the loop yields one option per entry
                // in methods, in list order.
                RenderMethodItem(content, 18, method, method, method);
            }
        }));
        // Keeps a reference to the rendered select in HttpSelector so other code can reach the
        // MudSelect directly.
        builder.AddComponentReferenceCapture(25, value => HttpSelector = (MudSelect<string>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one option and uses the six sequence numbers after sequence for its parts. method
    /// drives colour and hover tracking, value is what the select reports, and text is the label.
    /// The None option therefore passes "" for colour, null as its value and "None" as its label.
    /// </summary>
    private void RenderMethodItem(RenderTreeBuilder builder, int sequence, string method, string? value, string text)
    {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddAttribute(sequence + 1, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _active = method;
            StateHasChanged();
        }));
        // Clearing only when _active still names this option stops a leave event from an earlier
        // option from wiping the hover that the next option just set.
        builder.AddAttribute(sequence + 2, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            if (_active.Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                _active = "";
                StateHasChanged();
            }
        }));
        // The hovered option gets a background opacity of 0.2, and every other option gets 0.1.
        builder.AddComponentParameter(sequence + 3, "Style",
            $"border-left:solid 4px {GetColor(method)};background-color:{GetBackgroundColor(method, IsFocused(method) ? 0.2 : 0.1)};color:{GetColor(method)}");
        builder.AddComponentParameter(sequence + 4, "Value", value);
        builder.AddComponentParameter(sequence + 5, "ChildContent", (RenderFragment)(item => item.AddContent(sequence + 6, text)));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        if (selectedMethod != SelectedMethod)
        {
            selectedMethod = SelectedMethod;
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Sets the method from code: it updates the stored value, notifies the parent, then
    /// re-renders.
    /// </summary>
    public async Task SetMethod(string method)
    {
        selectedMethod = method;
        await SelectedMethodChanged.InvokeAsync(selectedMethod);
        StateHasChanged();
    }

    private List<string> methods = new()
    {
        "GET",
        "POST",
        "PUT",
        "DELETE",
        "PATCH",
        "OPTIONS",
        "HEAD",
    };

    public MudSelect<string> HttpSelector { get; set; }

    [Parameter]
    public EventCallback<string> SelectedMethodChanged { get; set; }

    private string _active = "";

    /// <summary>
    /// Maps a method to a hex colour, ignoring case, and gives blank or unknown methods the
    /// MudBlazor surface variable.
    /// </summary>
    private string GetColor(string method)
    {
        if (string.IsNullOrWhiteSpace(method))
        {
            return "var(--mud-palette-surface)";
        }
        
        return method.ToUpper() switch
        {
            "GET" => "#4caf50",
            "POST" => "#2196f3",
            "PUT" => "#ff9800",
            "DELETE" => "#f44336",
            "PATCH" => "#9c27b0",
            "OPTIONS" => "#3f51b5",
            "HEAD" => "#009688",
            _ => "var(--mud-palette-surface)"
        };
    }

    /// <summary>
    /// When nothing is hovered, a blank method counts as focused, so the None option stays
    /// highlighted at rest. Otherwise a case-insensitive match with _active decides.
    /// </summary>
    private bool IsFocused(string method)
    {
        if (string.IsNullOrWhiteSpace(method) && string.IsNullOrWhiteSpace(_active))
        {
            return true;
        }
        
        return method?.Equals(_active, StringComparison.OrdinalIgnoreCase) ?? false;
    }

    /// <summary>
    /// Turns GetColor's hex value into rgba with the given opacity; for example, "#4caf50" at 0.2
    /// gives "rgba(76, 175, 80, 0.2)". Non-hex colours such as the surface variable get a fixed
    /// translucent grey instead.
    /// </summary>
    private string GetBackgroundColor(string method, double opacity = 0.1)
    {
        var color = GetColor(method);
        if (string.IsNullOrWhiteSpace(color) || color.IndexOf("#") < 0)
        {
            return "rgba(66, 66, 66, 0.1)";
        }
        
        var hexColor = color.TrimStart('#');
        if (string.IsNullOrWhiteSpace(hexColor) || hexColor.Length < 6)
        {
            return "rgba(66, 66, 66, 0.1)";
        }
        
        var r = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        var g = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        var b = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        
        // Invariant formatting keeps the opacity as "0.2" rather than "0,2" under cultures that
        // use comma decimals.
        return FormattableString.Invariant($"rgba({r}, {g}, {b}, {opacity})");
    }
}
