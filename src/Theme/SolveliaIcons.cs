/*
 * Gathers every icon the app uses as string constants, mostly copies of MudBlazor's rounded
 * Material SVG strings, so components refer to SolveliaIcons instead of MudBlazor directly. Round
 * looks up a rounded icon at runtime from a ligature-style name by reflection, for callers that
 * only have the name as text.
 */
using System.Reflection;
using MudBlazor;

namespace Solvelia.Components.Theme;

/// <summary>
/// The app's icons: MudBlazor's Material SVGs, except Edit and CancelEdit, which are CSS-class icons
/// (app.css) because a class suffix is appended to them.
/// </summary>
public static class SolveliaIcons
{
    /// <summary>
    /// As const strings, each value is copied into the callers when they compile.
    /// </summary>
    public const string About = Icons.Material.Rounded.Info;
    public const string Add = Icons.Material.Rounded.Add;
    public const string AddCollection = Icons.Material.Rounded.CreateNewFolder;
    public const string AddRequestToCollection = Icons.Material.Rounded.PostAdd;
    public const string AddToCollection = Icons.Material.Rounded.PlaylistAdd;
    public const string Auth = Icons.Material.Rounded.Lock;
    public const string Back = Icons.Material.Rounded.ArrowBack;
    public const string Bolt = Icons.Material.Rounded.Bolt;
    public const string Bug = Icons.Material.Rounded.BugReport;
    /// <summary>
    /// A CSS class name, not SVG markup, so it only works where the component renders the value as
    /// a class.
    /// </summary>
    public const string CancelEdit = "solvelia-icon-cancel-edit";
    public const string Close = Icons.Material.Rounded.Close;
    public const string Code = Icons.Material.Rounded.Code;
    public const string CollapseLeft = Icons.Material.Rounded.KeyboardDoubleArrowLeft;
    public const string Collection = Icons.Material.Rounded.Folder;
    public const string CollectionItemAdded = Icons.Material.Rounded.CheckCircle;
    public const string Collections = Icons.Material.Rounded.FolderCopy;
    public const string Copy = Icons.Material.Rounded.ContentCopy;
    public const string DarkMode = Icons.Material.Rounded.DarkMode;
    public const string Delete = Icons.Material.Rounded.Delete;
    public const string DeleteHistory = Icons.Material.Rounded.DeleteSweep;
    /// <summary>
    /// Also a class name, paired with CancelEdit above.
    /// </summary>
    public const string Edit = "solvelia-icon-edit";
    public const string Empty = Icons.Material.Rounded.Inbox;
    public const string Environment = Icons.Material.Rounded.Layers;
    public const string ExpandRight = Icons.Material.Rounded.KeyboardDoubleArrowRight;
    public const string Export = Icons.Material.Rounded.FileUpload;
    public const string Filter = Icons.Material.Rounded.FilterList;
    public const string Fire = Icons.Material.Rounded.LocalFireDepartment;
    public const string Format = Icons.Material.Rounded.FormatAlignLeft;
    public const string FormatIndent = Icons.Material.Rounded.FormatIndentIncrease;
    /// <summary>
    /// Gears and Settings both point to the same Settings icon.
    /// </summary>
    public const string Gears = Icons.Material.Rounded.Settings;
    public const string Help = Icons.Material.Rounded.HelpOutline;
    public const string History = Icons.Material.Rounded.History;
    public const string Home = Icons.Material.Rounded.Home;
    public const string JustNow = Icons.Material.Rounded.FiberNew;
    public const string Key = Icons.Material.Rounded.Key;
    public const string LightMode = Icons.Material.Rounded.LightMode;
    public const string Load = Icons.Material.Rounded.Input;
    public const string LoadNewTab = Icons.Material.Rounded.OpenInNew;
    public const string MockServer = Icons.Material.Rounded.Dns;
    public const string MoreVert = Icons.Material.Rounded.MoreVert;
    public const string Network = Icons.Material.Rounded.Lan;
    public const string NoSecrets = Icons.Material.Rounded.VisibilityOff;
    public const string Pause = Icons.Material.Rounded.Pause;
    public const string Play = Icons.Material.Rounded.PlayArrow;
    public const string Plugins = Icons.Material.Rounded.Extension;
    public const string Preview = Icons.Material.Rounded.Visibility;
    public const string Recent = Icons.Material.Rounded.Update;
    public const string Refresh = Icons.Material.Rounded.Refresh;
    public const string Request = Icons.Material.Rounded.CallMade;
    public const string Response = Icons.Material.Rounded.CallReceived;
    public const string Save = Icons.Material.Rounded.Save;
    public const string Search = Icons.Material.Rounded.Search;
    public const string Secrets = Icons.Material.Rounded.Password;
    /// <summary>
    /// Same value as Gears.
    /// </summary>
    public const string Settings = Icons.Material.Rounded.Settings;
    public const string Stats = Icons.Material.Rounded.Insights;
    public const string Stop = Icons.Material.Rounded.Stop;
    public const string Time = Icons.Material.Rounded.Timer;
    public const string Trending = Icons.Material.Rounded.TrendingUp;
    public const string UrlImport = Icons.Material.Rounded.FileDownload;
    public const string Variables = Icons.Material.Rounded.DataObject;

    /// <summary>
    /// The rounded Material icon of a ligature name such as "laptop" or "dark_mode"; a name with no
    /// such icon gives the help icon.
    /// </summary>
    public static string Round(string name)
    {
        // Splits on underscores, drops empty parts and upper-cases only the first letter of each
        // part. So "dark_mode" becomes "DarkMode", "laptop" becomes "Laptop" and "__a" becomes
        // "A". The rest keeps its case, so "dark_MODE" becomes "DarkMODE", which finds no icon. A
        // null name becomes "", which also finds no field.
        var member = string.Concat((name ?? "").Split('_', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => char.ToUpperInvariant(part[0]) + part[1..]));
        // The lookup is case-sensitive and only finds public static members of the Rounded class.
        // MudBlazor's icons are const fields there, which GetField returns.
        var field = typeof(Icons.Material.Rounded).GetField(member, BindingFlags.Public | BindingFlags.Static);
        // A missing field or a non-string value gives Help.
        return field?.GetValue(null) as string ?? Help;
    }
}
