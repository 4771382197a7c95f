/*
 * Reads the text format written by SaveSerializer back into values through one forward-moving
 * cursor over the source string. Callers must read values in the same order and with the same
 * types they were written, because the text carries no field names or type tags. The needSep flag
 * carries the comma rule between calls: each value read sets it, and opening a class object or
 * array clears it so the first member needs no leading separator. Malformed input raises
 * SerializationException, and the nil token maps to null strings and to absent class objects and
 * arrays.
 */
using System;
using UnityEngine;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.Serialization;

public class SaveDeserializer : SaveSerializerConstant
{
	/// <summary>
	/// Reads the fields of one class object between its braces, in the order its writer emitted
	/// them, and returns the built object.
	/// </summary>
	public delegate T LoadObjectDelegate<T>(SaveDeserializer deserializer) where T: class, ISaveSerializable;

	private string str;
	private int sLen;
	/// <summary>
	/// Index of the next unread character; it only moves forward.
	/// </summary>
	private int cPos;
	/// <summary>
	/// Start of the value being read, kept for formatting error messages after the cursor has
	/// already moved past it.
	/// </summary>
	private int errorStartPos;
	/// <summary>
	/// True after a value has been read, meaning the next value must be preceded by FIELD_SEP.
	/// </summary>
	private bool needSep;
	
	public int saveVersion;

	public SaveDeserializer(string srcStr)
	{
		str = srcStr;
		sLen = srcStr.Length;
		cPos = 0;
		needSep = false;
		saveVersion = 0;
	}

	public bool isEnd()
	{
		return cPos >= sLen;
	}
	
	/// <summary>
	/// Only space, tab, newline and carriage return count as whitespace; the cursor stops at end of
	/// input.
	/// </summary>
	private void skipWhitespace()
	{
		while (cPos < sLen)
		{
			switch (str[cPos])
			{
				case ' ':
				case '\t':
				case '\n':
				case '\r':
					break;
				default:
					return;
			}
			cPos++;
		}
	}
	
	/// <summary>
	/// Consumes exactly one expected character and throws on end of input or on any other
	/// character. The flags control whether surrounding whitespace is skipped; string quotes turn
	/// this off so that spaces inside a string are kept.
	/// </summary>
	private void skipChar(char tokenChar, bool skipLeadingWs = true, bool skipTrailingWs = true)
	{
		if (skipLeadingWs)
			skipWhitespace();
		if (isEnd())
			throw new SerializationException("EOF");
		if (str[cPos] != tokenChar)
			throw new SerializationException(string.Format("unexpected character '{2}' at {0}, expecting '{1}'", cPos, tokenChar, str[cPos]));
		cPos++;
		if (skipTrailingWs)
			skipWhitespace();
	}
	
	/// <summary>
	/// Matches word only as a whole token, so the next character must be end of input or one of
	/// tokenEndCharsetS. For example, "nil]" matches NULL_MARK but "nilx" does not. The comparison
	/// is case-sensitive, and the cursor and trailing whitespace move only when proceed is true.
	/// </summary>
	private bool compareToken(string word, bool proceed)
	{
		if (isEnd())
			throw new SerializationException("EOF");
		int wordLen = word.Length;
		if (string.Compare(str, cPos, word, 0, wordLen, false) == 0)
		{
			if (cPos + wordLen >= sLen || tokenEndCharsetS.IndexOf(str[cPos + wordLen]) >= 0)
			{
				if (proceed)
				{
					cPos += wordLen;
					skipWhitespace();
				}
				return true;
			}
		}
		return false;
	}

	public bool readBool()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		if (isEnd())
			throw new SerializationException("EOF");

		errorStartPos = cPos;
		bool retVal = false;
		// The marks must stand alone: "1" reads true, but "10" matches neither mark and throws.
		if (compareToken(TRUE_MARK, true))
		{
			retVal = true;
		}
		else if (compareToken(FALSE_MARK, true))
		{
			retVal = false;
		}
		else
		{
			throw new SerializationException(string.Format("unexpected bool value at {0}", cPos));
		}
		skipWhitespace();
		needSep = true;
		return retVal;
	}
	
	public char readChar()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		errorStartPos = cPos;
		// The opening quote must come right at the cursor, and the character after it is taken as
		// it stands, even a space.
		skipChar(STRING_START, false, false);
		if (isEnd())
			throw new SerializationException("EOF");
		char ch = str[cPos++];
		if (ch == STRING_ESCAPE)
		{
			if (isEnd())
				throw new SerializationException("EOF");
			ch = str[cPos++];
		    // Escapes map by index between the two charsets: backslash-n yields a newline and
		    // backslash-0 a NUL, while an escape letter outside the set yields that letter itself.
		    int escCharIdx = escapedNextCharsetS.IndexOf(ch);
		    if (escCharIdx >= 0)
				ch = charNeedEscapeCharsetS[escCharIdx];
		}
		skipChar(STRING_END, false, true);
		needSep = true;
		return ch;
	}
	
	public string readNumString()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		if (isEnd())
			throw new SerializationException("EOF");
		errorStartPos = cPos;
		string valStr;
		if (str[cPos] == STRING_START) // NOTE: writeNum can handle numbers only so value do not need escaping, except NaN and +/- Infinity
		{
			// The separator was already consumed above, so needSep is cleared to keep readString
			// from demanding a second comma.
			needSep = false;
			valStr = readString();
			if (valStr == null)
				valStr = "0";
		}
		else
		{
			// An unquoted number runs up to the next whitespace, comma, or closing bracket or
			// brace, so "42,7" yields "42". If the cursor sits on a separator the result is empty,
			// which the numeric parsers reject.
			int valEndPos = str.IndexOfAny(tokenEndCharsetA, cPos);
			if (valEndPos < 0)
				valEndPos = sLen;
			valStr = str.Substring(cPos, valEndPos - cPos);
			cPos = valEndPos;
			skipWhitespace();
		}
		needSep = true;
		return valStr;
	}
	
	/// <summary>
	/// Converts through string's IConvertible.ToType with the invariant culture, so "1.5" reads as
	/// 1.5 whatever the device locale. Cursor errors pass through unchanged, while parse failures
	/// such as format or overflow errors are rewrapped as SerializationException naming
	/// errorStartPos.
	/// </summary>
	public T readNum<T>() where T: struct, IConvertible
	{
		try {
			IConvertible numVal = readNumString();
			return (T)numVal.ToType(typeof(T), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}

	/// <summary>
	/// Each typed reader below follows readNum's pattern with the type's own Parse; for example,
	/// "300" given to readByte overflows and surfaces as a formatting error at the value's start.
	/// </summary>
	public sbyte readSbyte()
	{
		try {
			return sbyte.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public short readShort()
	{
		try {
			return short.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public int readInt()
	{
		try {
			return int.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public long readLong()
	{
		try {
			return long.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public byte readByte()
	{
		try {
			return byte.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public ushort readUShort()
	{
		try {
			return ushort.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public uint readUInt()
	{
		try {
			return uint.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public ulong readULong()
	{
		try {
			return ulong.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public float readFloat()
	{
		try {
			return float.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public double readDouble()
	{
		try {
			return double.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public decimal readDecimal()
	{
		try {
			return decimal.Parse(readNumString(), CultureInfo.InvariantCulture);
		}
		catch (SerializationException serE) {
			throw serE;
		}
		catch (Exception e) {
			throw new SerializationException(string.Format("formatting error at {0}", errorStartPos), e);
		}
	}
	public DateTime readDateTimeSec()
	{
		// The value is whole seconds counted from SAVE_ZERO_DATE, so 86400 gives exactly one day
		// after it.
		return SAVE_ZERO_DATE.AddTicks(readLong() * TimeSpan.TicksPerSecond);
	}
	
	public string readString()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		errorStartPos = cPos;
		// The nil token gives null, which stays distinct from the empty string written as two
		// quotes.
		if (compareToken(NULL_MARK, true))
		{
			needSep = true;
			return null;
		}
		// No whitespace may come before the opening quote; any whitespace after a separator or an
		// earlier value has already been skipped.
		skipChar(STRING_START, false, false);
		
		StringBuilder strBld = new StringBuilder();
		// Reading stops at the first unescaped quote; if the input ends first, the closing
		// skipChar throws EOF.
		while (cPos < sLen && str[cPos] != STRING_END)
		{
			char ch = str[cPos];
			if (ch == STRING_ESCAPE)
			{
				cPos++;
				if (isEnd())
					throw new SerializationException("EOF");
				ch = str[cPos];
      			int escCharIdx = escapedNextCharsetS.IndexOf(ch);
		        if (escCharIdx >= 0)
					ch = charNeedEscapeCharsetS[escCharIdx];
			}
			strBld.Append(ch);
			cPos++;
		}

		skipChar(STRING_END, false, true);
		needSep = true;
		return strBld.ToString();
	}
	
	/// <summary>
	/// Returns true after consuming the opening brace, with needSep cleared for the first field, or
	/// false after the nil token. readClassObjectEnd must be called only in the true case, as
	/// readClassObject does.
	/// </summary>
	public bool readClassObjectStart()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		if (isEnd())
			throw new SerializationException("EOF");
		errorStartPos = cPos;
		if (str[cPos] == CLASS_OBJECT_START)
		{
			skipChar(CLASS_OBJECT_START);
			needSep = false;
			return true;
		}
		else if (compareToken(NULL_MARK, true))
		{
			needSep = true;
			return false;
		}
		throw new SerializationException(string.Format("unexpected class object at {0}", cPos));
	}
	
	public void readClassObjectEnd()
	{
		// Whitespace before the closing brace is skipped, and needSep is set so the next sibling
		// value needs a comma.
		skipChar(CLASS_OBJECT_END);
		needSep = true;
	}
	
	public T readClassObject<T>(LoadObjectDelegate<T> loadObjCallback) where T: class, ISaveSerializable
	{
		T classObj = null;
		if (readClassObjectStart())
		{
			// The callback reads fields with this same deserializer, so it must consume exactly
			// what the writer's AppendSaveString emitted before the closing brace.
			classObj = loadObjCallback(this);
			readClassObjectEnd();
		}
		return classObj;
	}
	
	/// <summary>
	/// An array is an opening bracket, the element count, then the elements, for example
	/// "[3,1,2,3]". Returns that count, with needSep left set by readInt so the first element
	/// expects a comma, or -1 for nil.
	/// </summary>
	public int readArrayStart()
	{
		if (needSep)
			skipChar(FIELD_SEP);
		if (isEnd())
			throw new SerializationException("EOF");
		errorStartPos = cPos;
		if (str[cPos] == ARRAY_START)
		{
			skipChar(ARRAY_START);
			needSep = false;
			return readInt();
		}
		else if (compareToken(NULL_MARK, true))
		{
			needSep = true;
			return -1;
		}
		throw new SerializationException(string.Format("unexpected array object at {0}", cPos));
	}
	public void readArrayEnd()
	{
		skipChar(ARRAY_END);
		needSep = true;
	}
	
	/// <summary>
	/// destArraySize forces the result length. Reading "[3,1,2,3]" with 2 gives {1,2} and reads and
	/// drops the third element; with 5 it gives {1,2,3,0,0}. A nil array gives a default-filled
	/// array of destArraySize, or null when destArraySize is negative.
	/// </summary>
	public int[] readIntArray(int destArraySize = -1)
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return destArraySize >= 0 ? new int[destArraySize] : null;
		if (destArraySize < 0) 
			destArraySize = arraySize;
		int[] array = new int[destArraySize];
		int idx;
		int min = Mathf.Min(arraySize, destArraySize);
		for (idx = 0; idx < min; idx++)
		{
			array[idx] = readInt();
		}
		// Surplus elements are still consumed so that the cursor reaches the closing bracket.
		for (; idx < arraySize; idx++)
		{
			readInt();
		}
		readArrayEnd();
		return array;
	}
	
	public List<int> readIntList()
	{
		// Unlike the array readers, the list readers return null for nil and take the full written
		// count.
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return null;
		List<int> list = new List<int>(arraySize);
		for (int idx = 0; idx < arraySize; idx++)
		{
			list.Add(readInt());
		}
		readArrayEnd();
		return list;
	}
	
	public T[] readNumArray<T>(int destArraySize = -1) where T: struct, IConvertible
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return destArraySize >= 0 ? new T[destArraySize] : null;
		if (destArraySize < 0) 
			destArraySize = arraySize;
		T[] array = new T[destArraySize];
		int idx;
		int min = Mathf.Min(arraySize, destArraySize);
		for (idx = 0; idx < min; idx++)
		{
			array[idx] = readNum<T>();
		}
		for (; idx < arraySize; idx++)
		{
			// Surplus elements are read as text only, so they are skipped without being converted
			// to T.
			readNumString();
		}
		readArrayEnd();
		return array;
	}
	
	public List<T> readNumList<T>() where T: struct, IConvertible
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return null;
		List<T> list = new List<T>(arraySize);
		for (int idx = 0; idx < arraySize; idx++)
		{
			list.Add(readNum<T>());
		}
		readArrayEnd();
		return list;
	}
	
	public string[] readStringArray(int destArraySize = -1)
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return destArraySize >= 0 ? new string[destArraySize] : null;
		if (destArraySize < 0) 
			destArraySize = arraySize;
		string[] array = new string[destArraySize];
		int idx;
		int min = Mathf.Min(arraySize, destArraySize);
		for (idx = 0; idx < min; idx++)
		{
			array[idx] = readString();
		}
		for (; idx < arraySize; idx++)
		{
			// Surplus strings are still parsed in full so that their quotes and escapes are
			// consumed correctly.
			readString();
		}
		readArrayEnd();
		return array;
	}
	
	public List<string> readStringList()
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return null;
		List<string> list = new List<string>(arraySize);
		for (int idx = 0; idx < arraySize; idx++)
		{
			list.Add(readString());
		}
		readArrayEnd();
		return list;
	}

	public T[] readClassObjectArray<T>(LoadObjectDelegate<T> loadObjCallback, int destArraySize = -1) where T: class, ISaveSerializable
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return destArraySize >= 0 ? new T[destArraySize] : null;
		if (destArraySize < 0) 
			destArraySize = arraySize;
		T[] array = new T[destArraySize];
		int idx;
		int min = Mathf.Min(arraySize, destArraySize);
		for (idx = 0; idx < min; idx++)
		{
			array[idx] = readClassObject<T>(loadObjCallback);
		}
		for (; idx < arraySize; idx++)
		{
			// Surplus objects still go through the callback, since only it knows how many fields
			// to consume, and the results are discarded.
			readClassObject<T>(loadObjCallback);
		}
		readArrayEnd();
		return array;
	}

	public List<T> readClassObjectList<T>(LoadObjectDelegate<T> loadObjCallback) where T: class, ISaveSerializable
	{
		int arraySize = readArrayStart();
		if (arraySize < 0)
			return null;
		List<T> list = new List<T>(arraySize);
		for (int idx = 0; idx < arraySize; idx++)
		{
			// Elements written as nil come back as null entries.
			list.Add(readClassObject(loadObjCallback));
		}
		readArrayEnd();
		return list;
	}
	
	
	// load methods to pass to function delegators (e.g. readClassObject)
	
	public static string LoadString(SaveDeserializer deserializer)		{ return deserializer.readString(); }
};
