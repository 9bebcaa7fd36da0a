/*
 * Turns a duration or a byte count into display text in the unit the request settings choose,
 * always with a '.' decimal point because the invariant culture is used.
 */
using System.Globalization;
using Solvelia.Components.Settings;

namespace Solvelia.Components.Shared;

/// <summary>Durations and sizes as the display settings ask.</summary>
public static class FormattingUtils
{
    /// <summary>
    /// Auto uses whole ms below 1000 ms, otherwise seconds with two decimals: 1234 ms gives "1.23
    /// s". Rounding happens after the test, so 999.6 ms gives "1000 ms".
    /// </summary>
    public static string FormatTime(TimeSpan duration, TimeDisplay display)
    {
        var ms = duration.TotalMilliseconds;
        return display switch
        {
            TimeDisplay.Milliseconds => ms.ToString("F0", CultureInfo.InvariantCulture) + " ms",
            TimeDisplay.Seconds => (ms / 1000).ToString("F2", CultureInfo.InvariantCulture) + " s",
            _ => ms < 1000 ? ms.ToString("F0", CultureInfo.InvariantCulture) + " ms" : (ms / 1000).ToString("F2", CultureInfo.InvariantCulture) + " s",
        };
    }

    /// <summary>
    /// Auto shows whole bytes below 1024, KB with one decimal below 1 MiB, and MB above that. For
    /// example, 1536 gives "1.5 KB" and 1048576 gives "1.0 MB". Kilobytes mode always shows two
    /// decimals.
    /// </summary>
    public static string FormatSize(long bytes, SizeDisplay display) => display switch
    {
        SizeDisplay.Bytes => bytes + " B",
        SizeDisplay.Kilobytes => (bytes / 1024.0).ToString("F2", CultureInfo.InvariantCulture) + " KB",
        _ => bytes < 1024 ? bytes + " B"
            : bytes < 1024 * 1024 ? (bytes / 1024.0).ToString("F1", CultureInfo.InvariantCulture) + " KB"
            : (bytes / (1024.0 * 1024)).ToString("F1", CultureInfo.InvariantCulture) + " MB",
    };
}
