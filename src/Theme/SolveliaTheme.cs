/*
 * MudTheme subclass that sets the app's light and dark colors, a wider left drawer and typography
 * in its constructor. Anything not assigned here keeps MudBlazor's default.
 */
using MudBlazor;

namespace Solvelia.Components.Theme;

/// <summary>The app's light and dark palettes.</summary>
public class SolveliaTheme : MudTheme
{
    public SolveliaTheme()
    {
        // Only these light colors are replaced, and every other palette entry keeps MudBlazor's
        // default.
        PaletteLight = new PaletteLight
        {
            Primary = "#5c6bc0",
            Secondary = "#26a69a",
            Tertiary = "#ab47bc",
            AppbarBackground = "#f5f5f7",
            AppbarText = "#424242",
            OverlayLight = "#eceff1",
        };
        // The dark palette also sets the background, surface and drawer colors to its own greys.
        PaletteDark = new PaletteDark
        {
            Primary = "#8c9eff",
            Secondary = "#4db6ac",
            Tertiary = "#ce93d8",
            Black = "#17171c",
            Background = "#1e1e24",
            Surface = "#24242b",
            AppbarBackground = "#1b1b20",
            DrawerBackground = "#1b1b20",
        };
        // The left drawer takes 26% of the viewport width, so it grows and shrinks with the
        // window.
        LayoutProperties = new LayoutProperties { DrawerWidthLeft = "26vw" };
        // Buttons and toggles keep the case their labels are written in.
        Typography = new Typography
        {
            Default = new DefaultTypography { FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"] },
            Button = new ButtonTypography { TextTransform = "none" },
        };
    }
}
