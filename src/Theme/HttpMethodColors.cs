namespace Solvelia.Components.Theme;

public static class HttpMethodColors
{
    public static string Get => "#4caf50";
    public static string Post => "#2196f3";
    public static string Put => "#ff9800";
    public static string Delete => "#f44336";
    public static string Patch => "#9c27b0";
    public static string Options => "#3f51b5";
    public static string Head => "#009688";
    /// <summary>
    /// Used for any method without its own property.
    /// </summary>
    public static string Default => "#424242";
}
