/*
 * Wraps a MudSelect of HTTP method names with two-way binding through SelectedMethod and
 * SelectedMethodChanged. Each option is drawn in its method's color with a colored left border and
 * a tinted background. The option held in _active, set by clicking it, gets a 0.2 tint instead of
 * 0.1. A style element publishes the selected method's color as CSS variables. With AllowNone, a
 * "None" option with a null value is added and the select becomes clearable and not required;
 * SetMethod lets a parent change the selection in code.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Http;

public class HttpRequestMethodDropdown : SolveliaBaseComponent
{
    [Parameter]
    public bool AllowNone { get; set; }

    [Parameter]
    public string Placeholder { get; set; }

    private string _selectedMethod;
    [Parameter]
    public string SelectedMethod
    {
        get => _selectedMethod;
        // Re-renders only when the incoming value differs, so assigning the same method again does
        // no work.
        set
        {
            if (_selectedMethod != value)
            {
                _selectedMethod = value;
                StateHasChanged();
            }
        }
    }

    protected override void OnParametersSet()
    {
        if (_selectedMethod != SelectedMethod)
        {
            _selectedMethod = SelectedMethod;
        }
        base.OnParametersSet();
    }

    /// <summary>
    /// Non-blank input is upper-cased, so "post" becomes "POST", matching the option values and the
    /// color table; blank or null input is stored as given. The parent is notified before this
    /// component re-renders.
    /// </summary>
    public async Task SetMethod(string method)
    {
        if (!string.IsNullOrWhiteSpace(method))
        {
            method = method.ToUpper();
        }

        _selectedMethod = method;

        await SelectedMethodChanged.InvokeAsync(_selectedMethod);
        StateHasChanged();
    }

    [Parameter]
    public EventCallback<string> SelectedMethodChanged { get; set; }

    /// <summary>
    /// Fixed option list; its order is the order in which options appear in the dropdown.
    /// </summary>
    private List<string> _methods = ["GET", "POST", "PUT", "DELETE", "PATCH", "OPTIONS", "HEAD"];
    public MudSelect<string> MethodDropdown { get; set; }
    /// <summary>
    /// Name of the last clicked option, or empty when no method option is active or None was
    /// clicked; IsFocused compares against it.
    /// </summary>
    private string _active = "";
    
    private string GetColor(string method)
    {
        if (string.IsNullOrWhiteSpace(method))
        {
            return HttpMethodColors.Default;
        }
        return method.ToUpper() switch
        {
            "GET" => HttpMethodColors.Get,
            "POST" => HttpMethodColors.Post,
            "PUT" => HttpMethodColors.Put,
            "DELETE" => HttpMethodColors.Delete,
            "PATCH" => HttpMethodColors.Patch,
            "OPTIONS" => HttpMethodColors.Options,
            "HEAD" => HttpMethodColors.Head,
            _ => HttpMethodColors.Default
        };
    }	

    private bool IsFocused(string method)
    {
        // A blank method stands for the None option, which counts as active whenever no method
        // option is.
        if (string.IsNullOrWhiteSpace(method) && string.IsNullOrWhiteSpace(_active))
        {
            return true;
        }

        // The comparison ignores case, so "get" matches an active "GET"; a null method with a
        // non-blank _active gives false.
        return method?.Equals(_active, StringComparison.OrdinalIgnoreCase) ?? false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "style");
        // The rule targets every element through '*', so these custom properties apply across the
        // whole page and not just this select; the doubled braces produce literal braces in the
        // interpolated string.
        builder.AddContent(1, $"* {{ --http-request-dropdown-color: {GetColor(_selectedMethod)}; --http-request-dropdown-hover-bg: {GetBackgroundColor(_selectedMethod, 0.1)}; }}");
        builder.CloseElement();

        builder.OpenComponent<MudSelect<string>>(7);
        builder.AddComponentParameter(8, "Clearable", AllowNone);
        builder.AddComponentParameter(9, "Class", Class + " http-request-dropdown mt-0");
        builder.AddComponentParameter(10, "Dense", true);
        builder.AddComponentParameter(11, "AdornmentColor", MudBlazor.Color.Inherit);
        builder.AddComponentParameter(12, "InputClass", "mud-palette-inherit w-100 justify-end");
        builder.AddComponentParameter(13, "Variant", Variant.Text);
        builder.AddComponentParameter(14, "Required", !AllowNone);
        builder.AddComponentParameter(15, "OuterClass", "http-request-dropdown-outer");
        builder.AddComponentParameter(16, "Placeholder", Placeholder);
        builder.AddComponentParameter(17, "Underline", false);
        builder.AddComponentParameter(18, "Value", _selectedMethod);
        // Stores the choice locally before notifying the parent; because the callback is bound to
        // this component, Blazor re-renders it after the call.
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string s) =>
        {
            _selectedMethod = s;
            await SelectedMethodChanged.InvokeAsync(s);
        }));
        builder.AddComponentParameter(20, "Style", $"width:100%;color:{GetColor(_selectedMethod)};border:none;background:linear-gradient(-90deg, var(--mud-palette-surface) 0%, transparent 100%);");
        builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(items =>
        {
            if (AllowNone)
            {
                items.OpenComponent<MudSelectItem<string>>(22);
                items.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _active = "";
                    StateHasChanged();
                }));
                items.AddAttribute(24, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () =>
                {
                    if (_active == "")
                    {
                        _active = "";
                        StateHasChanged();
                    }
                }));
                items.AddComponentParameter(25, "Style", $"border-left:solid 4px {HttpMethodColors.Default};background-color:{GetBackgroundColor("", IsFocused("") ? 0.2D : 0.1D)};color:{HttpMethodColors.Default};");
                items.AddComponentParameter(26, "Value", null);
                items.AddComponentParameter(27, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SolveliaText>(28);
                    item.AddComponentParameter(29, "Style", $"color:{HttpMethodColors.Default};");
                    item.AddComponentParameter(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, "None")));
                    item.CloseComponent();
                }));
                items.CloseComponent();
            }

            // Each foreach iteration gets its own method variable, so every handler and fragment
            // below captures the name of its own option.
            foreach (var method in _methods)
            {
                items.OpenComponent<MudSelectItem<string>>(32);
                items.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _active = method;
                    StateHasChanged();
                }));
                // Focusing the option that is already active clears _active, so its tint drops
                // back to 0.1 and the None option, if present, counts as active again.
                items.AddAttribute(34, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () =>
                {
                    if (_active.Equals(method, StringComparison.OrdinalIgnoreCase))
                    {
                        _active = "";
                        StateHasChanged();
                    }
                }));
                items.AddComponentParameter(35, "Style", $"border-left:solid 4px {GetColor(method)};background-color:{GetBackgroundColor(method, IsFocused(method) ? 0.2D : 0.1D)};color:{GetColor(method)};");
                items.AddComponentParameter(36, "Value", method);
                items.AddComponentParameter(37, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SolveliaText>(38);
                    item.AddComponentParameter(39, "Style", $"color:{GetColor(method)};");
                    item.AddComponentParameter(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, method)));
                    item.CloseComponent();
                }));
                items.CloseComponent();
            }
        }));
        // MethodDropdown is assigned only after rendering, so it stays null until the first render
        // completes.
        builder.AddComponentReferenceCapture(42, value => MethodDropdown = (MudSelect<string>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Turns the method's color into an rgba tint at the given opacity, so "#4caf50" with 0.2 gives
    /// rgba(76, 175, 80, 0.2). A color without '#', a null color or a bare '#' falls back to a grey
    /// tint at a fixed 0.1, ignoring the opacity argument.
    /// </summary>
    private string GetBackgroundColor(string method, double opacity = 0.1)
    {
        var color = GetColor(method);
        if (color?.IndexOf("#") < 0)
        {
            return $"rgba(66, 66, 66, 0.1)";
        }
        var rgb = color?.TrimStart('#');
        if (string.IsNullOrWhiteSpace(rgb))
        {
            return "rgba(66, 66, 66, 0.1)";
        }
        int r = int.Parse(rgb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        int g = int.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        int b = int.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Invariant formatting keeps 0.2 as "0.2" rather than "0,2", which CSS would not parse.
        return $"rgba({r}, {g}, {b}, {opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
    }
}
