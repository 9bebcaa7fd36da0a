// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
namespace Mythetech.Framework.Infrastructure;

/// <summary>The folder where the app keeps its data; every store writes its files below it.</summary>
public record AppDataFolder(string Path)
{
    /// <summary>The full path of a file or folder below the app-data folder; its parent folder exists.</summary>
    public string File(params string[] parts)
    {
        var path = System.IO.Path.Combine([Path, .. parts]);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        return path;
    }
}
