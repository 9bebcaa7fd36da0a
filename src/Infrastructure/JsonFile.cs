using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solvelia.Components.Infrastructure;

/// <summary>Reads and writes the stores' JSON files; HttpMethod is written as its name.</summary>
public static class JsonFile
{
    public static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new HttpMethodConverter() },
    };

    /// <summary>The file's value, or null when the file does not exist.</summary>
    public static T? Read<T>(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : default;

    public static void Write<T>(string path, T value) =>
        File.WriteAllText(path, JsonSerializer.Serialize(value, Options));

    private class HttpMethodConverter : JsonConverter<HttpMethod>
    {
        public override HttpMethod? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.GetString() is { Length: > 0 } method ? new HttpMethod(method) : null;

        public override void Write(Utf8JsonWriter writer, HttpMethod value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.Method);
    }
}
