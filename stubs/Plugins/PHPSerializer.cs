// Stand-in for the PHPSerializer library (PHPRPC) and its Serializable interface: PHP serialize()/unserialize()
// format. N; b:1; i:5; d:0.5; s:len:"..."; (UTF-8 byte length); a:n:{key;value...} for arrays, lists and
// dictionaries; C:len:"Class":len:{...} for Serializable objects; O:len:"Class":n:{...} for other objects.
// PHP has one string and one float type, so the .NET types come back this way: a char is written as PHP's
// escaped string S:1:"e"; and read back as a char; a d: number that is exactly a float value is read back as
// a float, any other as a double; i: gives an int (a long when it does not fit); a: gives an ArrayList when
// its keys are 0..n-1 (or an ArrayList is asked for), else a Hashtable. Class names are the .NET full names
// with '.' and '+' turned into '_'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

public interface Serializable
{
    byte[] Serialize();
    void UnSerialize(byte[] ss);
}

public static class PHPSerializer
{
    private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

    public static byte[] Serialize(object obj)
    {
        MemoryStream stream = new MemoryStream();
        write(stream, obj);
        return stream.ToArray();
    }

    public static object UnSerialize(byte[] ss, Type type)
    {
        int pos = 0;
        return read(ss, ref pos, type);
    }

    private static void write(MemoryStream stream, object obj)
    {
        if (obj == null)
        {
            ascii(stream, "N;");
            return;
        }
        switch (Type.GetTypeCode(obj.GetType()))
        {
            case TypeCode.DBNull:
                ascii(stream, "N;");
                return;
            case TypeCode.Boolean:
                ascii(stream, (bool)obj ? "b:1;" : "b:0;");
                return;
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                ascii(stream, "i:" + ((IFormattable)obj).ToString("D", CultureInfo.InvariantCulture) + ";");
                return;
            case TypeCode.Single:
                ascii(stream, "d:" + number((float)obj) + ";");
                return;
            case TypeCode.Double:
            case TypeCode.Decimal:
                ascii(stream, "d:" + number(Convert.ToDouble(obj, CultureInfo.InvariantCulture)) + ";");
                return;
            case TypeCode.Char:
                writeEscapedString(stream, obj.ToString());
                return;
            case TypeCode.String:
                writeString(stream, (string)obj);
                return;
        }
        if (obj is Serializable)
        {
            byte[] data = ((Serializable)obj).Serialize();
            writeClassName(stream, "C:", obj.GetType());
            ascii(stream, ":" + data.Length + ":{");
            stream.Write(data, 0, data.Length);
            ascii(stream, "}");
        }
        else if (obj is IDictionary)
        {
            IDictionary dictionary = (IDictionary)obj;
            ascii(stream, "a:" + dictionary.Count + ":{");
            foreach (DictionaryEntry entry in dictionary)
            {
                writeKey(stream, entry.Key);
                write(stream, entry.Value);
            }
            ascii(stream, "}");
        }
        else if (obj is IEnumerable)
        {
            List<object> items = new List<object>();
            foreach (object item in (IEnumerable)obj)
            {
                items.Add(item);
            }
            ascii(stream, "a:" + items.Count + ":{");
            for (int i = 0; i < items.Count; i++)
            {
                ascii(stream, "i:" + i + ";");
                write(stream, items[i]);
            }
            ascii(stream, "}");
        }
        else
        {
            FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            writeClassName(stream, "O:", obj.GetType());
            ascii(stream, ":" + fields.Length + ":{");
            foreach (FieldInfo field in fields)
            {
                writeString(stream, field.Name);
                write(stream, field.GetValue(obj));
            }
            ascii(stream, "}");
        }
    }

    /// <summary>
    /// PHP casts bool and float keys to int and turns a decimal-digit string such as "8" into the
    /// int key 8. Here any non-integer key is written as a string, so true becomes s:4:"True"; and
    /// "8" stays s:1:"8";.
    /// </summary>
    private static void writeKey(MemoryStream stream, object key)
    {
        switch (Type.GetTypeCode(key.GetType()))
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                write(stream, key);
                break;
            default:
                writeString(stream, Convert.ToString(key, CultureInfo.InvariantCulture));
                break;
        }
    }

    private static void writeString(MemoryStream stream, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        ascii(stream, "s:" + bytes.Length + ":\"");
        stream.Write(bytes, 0, bytes.Length);
        ascii(stream, "\";");
    }

    // PHP's S: string: the length counts the bytes, a backslash and two hex digits stand for one byte.
    private static void writeEscapedString(MemoryStream stream, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        StringBuilder sb = new StringBuilder();
        foreach (byte b in bytes)
        {
            if (b >= 0x20 && b < 0x7f && b != '\\')
            {
                sb.Append((char)b);
            }
            else
            {
                sb.Append('\\').Append(b.ToString("x2"));
            }
        }
        ascii(stream, "S:" + bytes.Length + ":\"" + sb + "\";");
    }

    private static void writeClassName(MemoryStream stream, string tag, Type type)
    {
        byte[] name = Encoding.UTF8.GetBytes(className(type));
        ascii(stream, tag + name.Length + ":\"");
        stream.Write(name, 0, name.Length);
        ascii(stream, "\"");
    }

    private static string number(double value)
    {
        if (double.IsNaN(value))
        {
            return "NAN";
        }
        if (double.IsPositiveInfinity(value))
        {
            return "INF";
        }
        if (double.IsNegativeInfinity(value))
        {
            return "-INF";
        }
        return value.ToString("R", CultureInfo.InvariantCulture);
    }

    private static void ascii(MemoryStream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }

    private static object read(byte[] ss, ref int pos, Type type)
    {
        char tag = (char)ss[pos];
        pos += 2;
        switch (tag)
        {
            case 'N':
                return null;
            case 'b':
                // PHP's unserialize accepts only b:0; and b:1; and fails on any other value; here
                // every text except "0" reads as true.
                return readUntil(ss, ref pos, ';') != "0";
            case 'i':
                {
                    long value = long.Parse(readUntil(ss, ref pos, ';'), CultureInfo.InvariantCulture);
                    if (value >= int.MinValue && value <= int.MaxValue)
                    {
                        return (int)value;
                    }
                    return value;
                }
            case 'd':
                {
                    string text = readUntil(ss, ref pos, ';');
                    double value;
                    if (text == "NAN")
                    {
                        value = double.NaN;
                    }
                    else if (text == "INF")
                    {
                        value = double.PositiveInfinity;
                    }
                    else if (text == "-INF")
                    {
                        value = double.NegativeInfinity;
                    }
                    else
                    {
                        value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    if (double.IsNaN(value) || (double)(float)value == value)
                    {
                        return (float)value;
                    }
                    return value;
                }
            case 's':
                {
                    int length = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
                    string value = Encoding.UTF8.GetString(ss, pos + 1, length);
                    pos += length + 3;
                    return value;
                }
            case 'S':
                {
                    int length = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
                    pos++;
                    byte[] bytes = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        if (ss[pos] == '\\')
                        {
                            bytes[i] = Convert.ToByte(Encoding.ASCII.GetString(ss, pos + 1, 2), 16);
                            pos += 3;
                        }
                        else
                        {
                            bytes[i] = ss[pos];
                            pos++;
                        }
                    }
                    pos += 2;
                    string value = Encoding.UTF8.GetString(bytes);
                    if (value.Length == 1)
                    {
                        return value[0];
                    }
                    return value;
                }
            case 'a':
                return readArray(ss, ref pos, type);
            case 'O':
                return readObject(ss, ref pos);
            case 'C':
                {
                    string name = readClassName(ss, ref pos);
                    int length = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
                    byte[] data = new byte[length];
                    Array.Copy(ss, pos + 1, data, 0, length);
                    pos += length + 2;
                    Type classType = findType(name);
                    if (classType == null)
                    {
                        throw new FormatException("PHPSerializer: unknown class " + name);
                    }
                    Serializable obj = (Serializable)Activator.CreateInstance(classType);
                    obj.UnSerialize(data);
                    return obj;
                }
            default:
                throw new FormatException("PHPSerializer: unexpected '" + tag + "' at " + (pos - 2));
        }
    }

    private static object readArray(byte[] ss, ref int pos, Type type)
    {
        int count = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
        pos++;
        List<object> keys = new List<object>();
        List<object> values = new List<object>();
        bool isList = true;
        for (int i = 0; i < count; i++)
        {
            object key = read(ss, ref pos, null);
            keys.Add(key);
            values.Add(read(ss, ref pos, null));
            if (!(key is int) || (int)key != i)
            {
                isList = false;
            }
        }
        pos++;
        if (type == typeof(ArrayList) || (isList && !typeof(IDictionary).IsAssignableFrom(type ?? typeof(object))))
        {
            return new ArrayList(values);
        }
        Hashtable table = new Hashtable();
        for (int i = 0; i < count; i++)
        {
            table[keys[i]] = values[i];
        }
        return table;
    }

    private static object readObject(byte[] ss, ref int pos)
    {
        string name = readClassName(ss, ref pos);
        int count = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
        pos++;
        Type classType = findType(name);
        // When no class matches the name, the fields come back as a Hashtable keyed by field name
        // and the class name is lost. PHP's unserialize instead returns a __PHP_Incomplete_Class
        // object that keeps the name.
        object obj = classType != null ? Activator.CreateInstance(classType) : null;
        Hashtable fields = new Hashtable();
        for (int i = 0; i < count; i++)
        {
            string fieldName = Convert.ToString(read(ss, ref pos, null), CultureInfo.InvariantCulture);
            object value = read(ss, ref pos, null);
            FieldInfo field = classType != null ? classType.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance) : null;
            if (field != null)
            {
                field.SetValue(obj, convert(value, field.FieldType));
            }
            fields[fieldName] = value;
        }
        pos++;
        return obj ?? fields;
    }

    private static object convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (type == typeof(char) && value is string && ((string)value).Length == 1)
        {
            return ((string)value)[0];
        }
        if (type == typeof(string))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // Reads ...:"Name": and returns Name.
    private static string readClassName(byte[] ss, ref int pos)
    {
        int length = int.Parse(readUntil(ss, ref pos, ':'), CultureInfo.InvariantCulture);
        string name = Encoding.UTF8.GetString(ss, pos + 1, length);
        pos += length + 3;
        return name;
    }

    private static string readUntil(byte[] ss, ref int pos, char end)
    {
        int start = pos;
        while (ss[pos] != end)
        {
            pos++;
        }
        pos++;
        return Encoding.ASCII.GetString(ss, start, pos - 1 - start);
    }

    private static string className(Type type)
    {
        return type.FullName.Replace('.', '_').Replace('+', '_');
    }

    private static Type findType(string name)
    {
        Type found;
        if (_types.TryGetValue(name, out found))
        {
            return found;
        }
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type candidate in types)
            {
                if (candidate != null && candidate.FullName != null && className(candidate) == name)
                {
                    _types[name] = candidate;
                    return candidate;
                }
            }
        }
        return null;
    }
}
