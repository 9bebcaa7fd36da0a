// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
// Stand-in: the desktop host opens links in the system browser; the app's implementation opens a
// new browser tab instead.
namespace Mythetech.Framework.Infrastructure;

public interface ILinkOpenService
{
    Task OpenLinkAsync(string url);
}
