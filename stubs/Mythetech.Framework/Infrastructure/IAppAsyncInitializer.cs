// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
namespace Mythetech.Framework.Infrastructure;

/// <summary>Prepares the app's storage before anything reads it.</summary>
public interface IAppAsyncInitializer
{
    Task InitializeAsync();
}
