/*
 * Writes values into a compact comma-separated text that SaveDeserializer reads back in the same
 * order. SaveSerializerConstant holds the token characters and charsets, so that both sides agree
 * on them. Each write first appends a separator when needSep is set, then the value, then sets
 * needSep. Class objects and arrays clear needSep after their opening character, so their first
 * member has no leading comma. ToString returns everything written so far.
 */
using System;
using UnityEngine;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

public class SaveSerializerConstant
{
	protected const char FIELD_SEP = ',';
	protected const char CLASS_OBJECT_START = '{';
	protected const char CLASS_OBJECT_END = '}';
	protected const char ARRAY_START = '[';
	protected const char ARRAY_END = ']';
	protected const char STRING_START = '\"';
	protected const char STRING_END = '\"';
	protected const char STRING_ESCAPE = '\\';
	protected const string NULL_MARK = "nil";
	protected const string TRUE_MARK = "1";
	protected const string FALSE_MARK = "0";

	/// <summary>
	/// Epoch shared by writeDateTimeSec and readDateTimeSec; both sides must use the same value.
	/// </summary>
	protected static DateTime SAVE_ZERO_DATE = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
	/// <summary>
	/// These are the characters that end an unquoted token, held as an array for IndexOfAny and as
	/// a string for IndexOf; the two must list the same characters.
	/// </summary>
	protected static char[] tokenEndCharsetA = new char[] {' ', '\t', '\n', '\r', FIELD_SEP, CLASS_OBJECT_END, ARRAY_END};
	protected static string tokenEndCharsetS = " \t\n\r" + FIELD_SEP + CLASS_OBJECT_END + ARRAY_END;
	/// <summary>
	/// Paired by index with escapedNextCharsetS: a tab in a string is written as a backslash then
	/// 't', and the reader maps 't' back through the same index.
	/// </summary>
	protected static string charNeedEscapeCharsetS = new string(new char[] {STRING_ESCAPE, STRING_START, '\0', '\t', '\n', '\r'});
	protected static string escapedNextCharsetS = new string(new char[] {STRING_ESCAPE, STRING_START, '0', 't', 'n', 'r'});
}

public class SaveSerializer : SaveSerializerConstant
{
	private StringBuilder strBld;
	private bool needSep;
	
	public SaveSerializer()
	{
		strBld = new StringBuilder(1024);
		needSep = false;
	}

	public override string ToString()
	{
		return strBld.ToString();
	}

	public void writeBool(bool val)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		// Booleans are the bare tokens "1" and "0", which the reader matches as whole tokens.
		strBld.Append(val ? TRUE_MARK : FALSE_MARK);
		needSep = true;
	}

	public void writeChar(char val)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		strBld.Append(STRING_START);
		int escCharIdx;
		if ((escCharIdx = charNeedEscapeCharsetS.IndexOf(val)) >= 0)
		{
			strBld.Append(STRING_ESCAPE);
			strBld.Append(escapedNextCharsetS[escCharIdx]);
		}
		else
		{
			strBld.Append(val);
		}
		strBld.Append(STRING_END);
		needSep = true;
	}
	
	public void writeNum(IFormattable val, string format = null)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		string valStr = val.ToString(format, CultureInfo.InvariantCulture);
		// A formatted value containing a separator or whitespace is quoted so that the reader's
		// unquoted scan does not split it; for example, 1234567 with format "N0" gives "1,234,567"
		// and is written inside quotes. needSep is cleared first because the comma was already
		// appended.
		if (valStr.IndexOfAny(SaveSerializerConstant.tokenEndCharsetA) >= 0)
		{
			// NOTE: writeNum can handle numbers only so value do not need escaping, except NaN and +/- Infinity
			needSep = false;
			writeString(valStr);
		}
		else
		{
			strBld.Append(valStr);
		}
		needSep = true;
	}
	
	public void writeSbyte(sbyte val) { writeNum(val); }
	public void writeShort(short val) { writeNum(val); }
	public void writeInt(int val) { writeNum(val); }
	public void writeLong(long val) { writeNum(val); }
	public void writeByte(byte val) { writeNum(val); }
	public void writeUShort(ushort val) { writeNum(val); }
	public void writeUInt(uint val) { writeNum(val); }
	public void writeULong(ulong val) { writeNum(val); }
	public void writeFloat(float val, string format = null) { writeNum(val, format); }
	public void writeDouble(double val, string format = null) { writeNum(val, format); }
	public void writeDecimal(decimal val, string format = null) { writeNum(val, format); }
	/// <summary>
	/// The tick count divides with truncation toward zero, so 90.7 seconds after SAVE_ZERO_DATE is
	/// stored as 90.
	/// </summary>
	public void writeDateTimeSec(DateTime val) { writeLong((val - SAVE_ZERO_DATE).Ticks / TimeSpan.TicksPerSecond); } // store as int64 second, NO finer resolution, NO timezone conversion
	
	public void writeString(string valStr)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		// A null string is written as the bare nil token, while an empty string becomes two
		// quotes.
		if (valStr == null)
		{
			strBld.Append(NULL_MARK);
		}
		else
		{
			strBld.Append(STRING_START);
			for (int ii = 0; ii < valStr.Length; ii++)
			{
			    char ch = valStr[ii];
				int escCharIdx;
				if ((escCharIdx = charNeedEscapeCharsetS.IndexOf(ch)) >= 0)
				{
					strBld.Append(STRING_ESCAPE);
					strBld.Append(escapedNextCharsetS[escCharIdx]);
				}
				else
				{
				    strBld.Append(ch);
				}
			}
			strBld.Append(STRING_END);
		}
		needSep = true;
	}

	public void writeClassObject(ISaveSerializable valClassObj)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		if (valClassObj == null)
		{
			strBld.Append(NULL_MARK);
		}
		else
		{
			strBld.Append(CLASS_OBJECT_START);
			// The object's AppendSaveString writes its fields with this serializer, so clearing
			// needSep keeps a comma off the first field.
			needSep = false;
			valClassObj.AppendSaveString(this);
			strBld.Append(CLASS_OBJECT_END);
		}
		needSep = true;
	}

	public void writeNumArray<T>(ICollection<T> valArray, string format = null) where T: IFormattable
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		if (valArray == null)
		{
			strBld.Append(NULL_MARK);
		}
		else
		{
			strBld.Append(ARRAY_START);
			needSep = false;
			// The count goes first so the reader can size its result; for example, an int list
			// {5,7} becomes "[2,5,7]".
			writeInt(valArray.Count);
			foreach (T val in valArray)
			{
				writeNum(val, format);
			}
			strBld.Append(ARRAY_END);
		}
		needSep = true;
	}
	
	public void writeStringArray(ICollection<string> valArray)
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		if (valArray == null)
		{
			strBld.Append(NULL_MARK);
		}
		else
		{
			strBld.Append(ARRAY_START);
			needSep = false;
			writeInt(valArray.Count);
			foreach (string val in valArray)
			{
				writeString(val);
			}
			strBld.Append(ARRAY_END);
		}
		needSep = true;
	}
	
	public void writeClassObjectArray<T>(ICollection<T> valArray) where T: ISaveSerializable
	{
		if (needSep)
			strBld.Append(FIELD_SEP);
		if (valArray == null)
		{
			strBld.Append(NULL_MARK);
		}
		else
		{
			strBld.Append(ARRAY_START);
			needSep = false;
			writeInt(valArray.Count);
			foreach (T val in valArray)
			{
				writeClassObject(val);
			}
			strBld.Append(ARRAY_END);
		}
		needSep = true;
	}
};
