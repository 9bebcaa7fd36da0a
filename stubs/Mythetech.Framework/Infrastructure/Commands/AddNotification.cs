// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using MudBlazor;

namespace Mythetech.Framework.Infrastructure.Commands;

/// <summary>Asks the app to show a notification.</summary>
public record AddNotification(string Message, Severity Severity);
