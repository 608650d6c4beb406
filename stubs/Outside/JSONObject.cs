// Small replacement for the JSONObject class, written for this project (not the original): builds arrays and objects of strings and prints real JSON.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    private Type type;
    private readonly List<JSONObject> list = new List<JSONObject>();
    private readonly List<string> keys = new List<string>();
    private string str;

    public JSONObject()
    {
        type = Type.NULL;
    }

    public JSONObject(Type t)
    {
        type = t;
    }

    // Adds an element; a NULL object becomes an ARRAY.
    public void Add(JSONObject obj)
    {
        // Only a NULL object becomes an ARRAY here, and null is added; the JSONObject class turns
        // any non-array into an ARRAY and ignores null.
        if (type == Type.NULL)
            type = Type.ARRAY;
        list.Add(obj);
    }

    // Adds a string field; a NULL object becomes an OBJECT.
    public void AddField(string name, string val)
    {
        if (type == Type.NULL)
            type = Type.OBJECT;
        keys.Add(name);
        list.Add(new JSONObject(Type.STRING) { str = val });
    }

    public override string ToString()
    {
        var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream, options))
                Write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.STRING:
                if (str == null)
                    writer.WriteNullValue();
                else
                    writer.WriteStringValue(str);
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list)
                    item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < keys.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    list[i].Write(writer);
                }
                writer.WriteEndObject();
                break;
            // NUMBER and BOOL print as null here; the JSONObject class prints their values.
            default:
                writer.WriteNullValue();
                break;
        }
    }
}
