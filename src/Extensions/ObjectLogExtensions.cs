/*
 * Turns a JSON string or any object into a flat attribute dictionary for logging, flattening a
 * top-level "response" member one level. Any failure, in serializing or parsing, yields a
 * two-entry dictionary holding the input and the exception message instead.
 */
using System.Text.Json;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Monitoring.Extensions;

public static class ObjectLogExtensions
{
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };
        
    public static Dictionary<string, object?> GetObjectLogAttributes(this string jsonStr)
    {
        Dictionary<string, object?> logAttributes;
        try
        {
            // Values come back as JsonElement; a top-level array or scalar throws and falls into
            // the catch.
            logAttributes = jsonStr.IsValidStr() ? JsonSerializer.Deserialize<Dictionary<string, object?>>(jsonStr) ?? [] : [];
            if (logAttributes.TryGetValue("response", out var response) && response is JsonElement { ValueKind: JsonValueKind.Object or JsonValueKind.String }) {
                // JsonElement.ToString gives the raw JSON for an object and the text for a string.
                // A "response" given either as an object or as a JSON string is flattened one
                // level. {"response":{"id":5}} gives "response.id"=5. Any other response stays.
                var responseStr = response.ToString()!;
                logAttributes.Remove("response");
                var responseLogAttributes = responseStr.IsValidStr() ? JsonSerializer.Deserialize<Dictionary<string, object?>>(responseStr) ?? [] : [];
                foreach (var logAttLoop in responseLogAttributes)
                {
                    // Add throws if the flattened key already exists, e.g. for
                    // {"response":{"id":5},"response.id":1}, and then the whole result becomes the
                    // failure dictionary.
                    logAttributes.Add($"response.{logAttLoop.Key}", logAttLoop.Value);
                }
            }
        }
        catch(Exception ex)
        {
            logAttributes = new Dictionary<string, object?>
            {
                {"failedParse", jsonStr },
                {"failedParseReason", ex.Message }
            };
        }
        return logAttributes;
    }

    public static Dictionary<string, object?> GetObjectLogAttributes(this object obj)
    {
        try
        {
            // CamelCase naming turns a Response property into "response", so it gets flattened;
            // the indented text only shows up in failedParse.
            return GetObjectLogAttributes(JsonSerializer.Serialize(obj, _jsonSerializerOptions));
        }
        catch(Exception ex)
        {
            return new Dictionary<string, object?>
            {
                {"failedParse", obj.ToString() ?? string.Empty},
                {"failedParseReason", ex.Message }
            };
        }
    }
}
