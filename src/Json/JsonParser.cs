using System.Text.Json;

namespace Json;

/// <summary>
/// Reads JSON into plain values: objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;
/// and numbers double, so a saved list of ids comes back as boxed doubles.
/// </summary>
public static class JsonParser
{
    /// <summary>
    /// Returns null when the text is JSON but not an object; text that is not JSON throws.
    /// </summary>
    public static IDictionary<string, object>? FromJson(string json)
    {
        using var document = JsonDocument.Parse(json);
        return ToValue(document.RootElement) as IDictionary<string, object>;
    }

    public static string ToJson(object value) => JsonSerializer.Serialize(value);

    private static object? ToValue(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Object => element.EnumerateObject().ToDictionary(property => property.Name, property => ToValue(property.Value)!),
        JsonValueKind.Array => element.EnumerateArray().Select(item => ToValue(item)!).ToList(),
        JsonValueKind.Number => element.GetDouble(),
        JsonValueKind.String => element.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };
}
