// Stand-in for Matt Schoen's JSONObject library (1.x API shape). The parsing is done by System.Text.Json;
// as in 1.x, a string keeps its raw text between the quotes (escapes such as \u4e09 are not decoded),
// a number sets n and leaves str null, and null or invalid text gives a NULL object.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public double n;
    public bool b;

    private JSONObject()
    {
    }

    public JSONObject(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        JSONObject parsed = new JSONObject();
        try
        {
            Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(str), new JsonReaderOptions { MaxDepth = 1000 });
            if (!reader.Read())
            {
                return;
            }
            parsed.read(ref reader);
            if (reader.Read())
            {
                return;
            }
        }
        catch (JsonException)
        {
            return;
        }
        type = parsed.type;
        list = parsed.list;
        keys = parsed.keys;
        this.str = parsed.str;
        n = parsed.n;
        b = parsed.b;
    }

    public JSONObject this[int index]
    {
        get { return index >= 0 && index < list.Count ? list[index] : null; }
    }

    public JSONObject GetField(string name)
    {
        if (type == Type.OBJECT)
        {
            int index = keys.IndexOf(name);
            if (index >= 0)
            {
                return list[index];
            }
        }
        return null;
    }

    public string print()
    {
        StringBuilder sb = new StringBuilder();
        print(sb);
        return sb.ToString();
    }

    private void print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                sb.Append('"').Append(str).Append('"');
                break;
            case Type.NUMBER:
                sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.BAKED:
                sb.Append(str);
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append('"').Append(keys[i]).Append("\":");
                    list[i].print(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    list[i].print(sb);
                }
                sb.Append(']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    // Reads the value whose first token the reader is on; leaves the reader on its last token.
    private void read(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                type = Type.STRING;
                str = Encoding.UTF8.GetString(reader.ValueSpan);
                break;
            case JsonTokenType.Number:
                type = Type.NUMBER;
                n = double.Parse(Encoding.UTF8.GetString(reader.ValueSpan), NumberStyles.Float, CultureInfo.InvariantCulture);
                break;
            case JsonTokenType.True:
            case JsonTokenType.False:
                type = Type.BOOL;
                b = reader.TokenType == JsonTokenType.True;
                break;
            case JsonTokenType.StartObject:
                type = Type.OBJECT;
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                {
                    string key = Encoding.UTF8.GetString(reader.ValueSpan);
                    reader.Read();
                    JSONObject child = new JSONObject();
                    child.read(ref reader);
                    keys.Add(key);
                    list.Add(child);
                }
                break;
            case JsonTokenType.StartArray:
                type = Type.ARRAY;
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    JSONObject child = new JSONObject();
                    child.read(ref reader);
                    list.Add(child);
                }
                break;
            default:
                type = Type.NULL;
                break;
        }
    }
}
