// Stand-in, part of the replacement of the maker's framework (Mythetech.Framework):
// published when the release feed offers a newer version.
namespace Mythetech.Framework.Desktop.Updates.Events;

public record UpdateAvailable(UpdateInfo Update);
