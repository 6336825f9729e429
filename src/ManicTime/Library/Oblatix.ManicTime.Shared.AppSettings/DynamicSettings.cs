using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// An immutable JSON tree of settings addressed by dotted paths ("errorReports.email"). Update returns a new tree.
/// </summary>
public class DynamicSettings
{
    private readonly JsonObject _root;

    public DynamicSettings() : this(new JsonObject())
    {
    }

    /// <summary>Parses settings file text; empty text gives empty settings.</summary>
    public DynamicSettings(string json)
        : this(string.IsNullOrWhiteSpace(json) ? new JsonObject()
            : JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject
              ?? throw new FormatException("Settings must be a JSON object."))
    {
    }

    internal DynamicSettings(JsonObject root) => _root = root;

    /// <summary>The tree itself; callers must not change it.</summary>
    internal JsonObject Root => _root;

    public DynamicSettings Update(string path, object value)
    {
        var root = (JsonObject)_root.DeepClone();
        var parts = path.Split('.');
        var node = root;
        foreach (var part in parts[..^1])
        {
            if (node[part] is not JsonObject child)
                node[part] = child = new JsonObject();
            node = child;
        }
        node[parts[^1]] = value is JsonNode n ? n.DeepClone() : value == null ? null : JsonSerializer.SerializeToNode(value, value.GetType());
        return new DynamicSettings(root);
    }

    public JsonNode? GetNode(string path)
    {
        JsonNode? node = _root;
        foreach (var part in path.Split('.'))
        {
            if (node is not JsonObject obj || !obj.TryGetPropertyValue(part, out node))
                return null;
        }
        return node;
    }

    /// <summary>A string value as it is, any other value as JSON text; null when missing.</summary>
    public string? Get(string path) => GetNode(path)?.ToString();

    /// <summary>Converts the value (strings are parsed, so "true" gives a bool and "01:30:00" a TimeSpan); default when missing.</summary>
    public T Get<T>(string path)
    {
        var node = GetNode(path);
        if (node == null)
            return default!;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type == typeof(string))
            return (T)(object)node.ToString();
        if (node is JsonValue value && value.GetValueKind() == JsonValueKind.String)
        {
            var text = value.GetValue<string>();
            return text.Length == 0 ? default! : (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text)!;
        }
        return node.Deserialize<T>()!;
    }

    public override string ToString() => _root.ToJsonString();
}
