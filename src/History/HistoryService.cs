using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.Infrastructure;

namespace Solvelia.Components.History;

public interface IHistoryService
{
    event Action? HistoryChanged;

    /// <summary>Stores the record; its request and response bodies only while "Save HTTP Content" is on.</summary>
    void AddRecord(HistoryRecord record);

    /// <summary>Copies of the records, newest first.</summary>
    IEnumerable<HistoryRecord>? GetHistory();

    void DeleteAllHistoryRecords();
}

/// <summary>The history, kept in history.json in the app-data folder.</summary>
public class HistoryService(AppDataFolder folder, ISettingsProvider settings) : IHistoryService
{
    private readonly object _lock = new();

    public event Action? HistoryChanged;

    private string Path => folder.File("history.json");

    public void AddRecord(HistoryRecord record)
    {
        var saveContent = settings.GetSettings<HistorySettings>()?.SaveHttpContent == true;
        lock (_lock)
        {
            var records = JsonFile.Read<List<HistoryRecord>>(Path) ?? [];
            records.Add(new HistoryRecord
            {
                Id = record.Id,
                Timestamp = record.Timestamp,
                RequestId = record.RequestId,
                RequestUri = record.RequestUri,
                HttpMethod = record.HttpMethod,
                StatusCode = record.StatusCode,
                DisplayText = saveContent ? record.DisplayText : "",
                Request = saveContent ? record.Request?.Copy() : null,
                Response = saveContent ? record.Response : null,
            });
            JsonFile.Write(Path, records);
        }
        HistoryChanged?.Invoke();
    }

    public IEnumerable<HistoryRecord>? GetHistory()
    {
        lock (_lock)
            return (JsonFile.Read<List<HistoryRecord>>(Path) ?? []).OrderByDescending(r => r.Timestamp).ToList();
    }

    public void DeleteAllHistoryRecords()
    {
        lock (_lock)
            JsonFile.Write(Path, new List<HistoryRecord>());
        HistoryChanged?.Invoke();
    }
}
