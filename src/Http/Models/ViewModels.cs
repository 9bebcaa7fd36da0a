namespace Solvelia.Components.Http.Models;

/// <summary>An editable key/value row.</summary>
public class DictionaryViewModel
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Key { get; set; } = "";

    public string Value { get; set; } = "";

    public bool IsSystemHeader { get; set; }
}

public class HeaderModel : DictionaryViewModel
{
    public bool Enabled { get; set; } = true;
}

public class QueryParameterModel
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Key { get; set; } = "";

    public string Value { get; set; } = "";

    public bool Enabled { get; set; } = true;
}

public enum RequestBodyType
{
    None,
    FormData,
    MultipartFormData,
    Raw,
    Binary
}

public enum ResponseViewType
{
    Raw,
    Text,
    Html
}

public enum RequestPanelViewType
{
    Body,
    Headers,
    QueryParams
}

public enum ResponsePanelViewType
{
    Response,
    Headers
}

public static class ViewModelExtensions
{
    public static List<HeaderModel> ToViewModel(this IEnumerable<KeyValuePair<string, string>> headers) =>
        headers.Select(h => new HeaderModel { Key = h.Key, Value = h.Value }).ToList();

    public static List<DictionaryViewModel> ToViewModel(this Dictionary<string, string> values) =>
        values.Select(v => new DictionaryViewModel { Key = v.Key, Value = v.Value }).ToList();

    /// <summary>Rows with a blank key are skipped; of rows sharing a key, the last one wins.</summary>
    public static Dictionary<string, string> ToSafeDictionary(this IEnumerable<DictionaryViewModel> rows)
    {
        var result = new Dictionary<string, string>();
        foreach (var row in rows ?? [])
        {
            if (!string.IsNullOrWhiteSpace(row.Key))
                result[row.Key] = row.Value ?? "";
        }
        return result;
    }
}
