// Replaces JSONObject, a Unity JSON library, with the members that the launcher reads; System.Text.Json parses.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
    public List<JSONObject> list = new List<JSONObject>();
    public string str;

    public JSONObject(string json) : this(JsonDocument.Parse(json).RootElement)
    {
    }

    JSONObject(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                str = element.GetString();
                break;
            case JsonValueKind.Array:
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(new JSONObject(item));
                }
                break;
            // Member names are dropped here, unlike JSONObject, which keeps them in its keys list.
            case JsonValueKind.Object:
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    list.Add(new JSONObject(property.Value));
                }
                break;
        }
    }
}
