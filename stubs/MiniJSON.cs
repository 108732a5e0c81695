// Stand-in for MiniJSON (not served by NuGet): Json.Deserialize hands on to System.Text.Json and gives
// IDictionary, IList, string, long or double, bool or null, as MiniJSON does; null for text that is no JSON.
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try { return convert(JsonDocument.Parse(json).RootElement); }
            catch (JsonException) { return null; }
        }

        static object convert(JsonElement element) => element.ValueKind switch
        {
            JsonValueKind.Object => element.EnumerateObject().ToDictionary(p => p.Name, p => convert(p.Value)),
            JsonValueKind.Array => element.EnumerateArray().Select(convert).ToList(),
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.TryGetInt64(out long whole) ? whole : element.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };
    }
}
