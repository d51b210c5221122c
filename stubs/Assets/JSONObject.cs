// Stand-in of the JSONObject asset: builds a JSON object field by field and prints it, handing
// on to System.Text.Json.
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    readonly JsonObject node = new JsonObject();

    public void AddField(string name, string value) { node[name] = value; }
    public void AddField(string name, int value) { node[name] = value; }
    public void AddField(string name, float value) { node[name] = value; }
    public void AddField(string name, bool value) { node[name] = value; }
    public void AddField(string name, JSONObject value) { node[name] = JsonNode.Parse(value.Print()); }

    public string Print(bool pretty = false)
    {
        return node.ToJsonString(new JsonSerializerOptions { WriteIndented = pretty });
    }
}
