/*
 * Renders an HTTP method as a chip. Its text color comes from the method name, and its background
 * is that same color at 10% opacity. Nothing is rendered while Method or its name is null.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Solvelia.Components.Theme;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Http;

public class HttpMethodChip : ComponentBase
{
    [Inject]
    private SolveliaAppState AppState { get; set; } = null!;

    [Parameter]
    public HttpMethod Method { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Method?.Method != null)
        {
            builder.OpenComponent<SolveliaChip<HttpMethod>>(0);
            builder.AddComponentParameter(1, "Value", Method);
            builder.AddComponentParameter(2, "Style", $"color:{GetColor(Method.Method)};background-color:{GetBackgroundColor(Method.Method)}");
            builder.CloseComponent();
        }
    }

    private string GetColor(string method)
    {
        if (string.IsNullOrWhiteSpace(method))
        {
            return HttpMethodColors.Default;
        }

        // Matching ignores case through ToUpper; any name outside the seven listed, such as
        // "TRACE", gets the default color.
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

    private string GetBackgroundColor(string method)
    {
        if (string.IsNullOrWhiteSpace(method))
        {
            return "rgba(0, 0, 0, 0.1)";
        }
        
        var color = GetColor(method);
        // A color without '#' cannot be split into channels, so a white tint is used instead.
        if (color.IndexOf("#") < 0)
        {
            return "rgba(255, 255, 255, 0.1)";
        }
        
        // Expects six hex digits after the '#', and any digits beyond them are ignored; for
        // example "#4caf50" becomes rgba(76, 175, 80, 0.1).
        string rgb = color.TrimStart('#');
        int r = int.Parse(rgb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        int g = int.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        int b = int.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return $"rgba({r}, {g}, {b}, 0.1)";
    }
}
