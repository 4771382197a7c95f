/*
 * Holds localized text for several languages, each split into named groups of string lines, set up
 * in the inspector or parsed from a text asset per language. SplitFileLine cuts raw file text into
 * lines, LoadTextLines reads the first line as the language type and the rest as "[group]" headers
 * followed by escaped text lines, and DumpTextLines writes the same format back. The component's
 * lookup methods share the loadTextFileDone flag: when autoLoadTextFile is set, the first lookup
 * reparses every language's text asset once before answering.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

[AddComponentMenu("staticRes/LanguageString")]
public class LanguageString : MonoBehaviour
{
    [Serializable]
    public class LangStringGroupContent
    {
        /// <summary>
        /// Name matched exactly by LangStringContent.getGroupContent and getGroupIndex.
        /// </summary>
        public string _groupName;
        /// <summary>
        /// Each entry is already unescaped, so it may hold real line breaks; the indexer does no
        /// bounds check.
        /// </summary>
        public string[] _textArray;
        public string this[int textId]
        {
            get { return _textArray[textId]; }
        }
    }
    [Serializable]
    public class LangStringContent
    {
        public string _langType;
        public Font _font;
        public TextAsset _sourceTextFile;
        public LangStringGroupContent[] _groupContent;
        public LangStringGroupContent this[int groupIndex]
        {
            get { return _groupContent[groupIndex]; }
        }

        public LangStringGroupContent getGroupContent(string groupName)
        {
            // Searching from the end means that if two groups share a name, the later one wins;
            // getGroupIndex and the component's language searches follow the same rule.
            for (int i = _groupContent.Length - 1; i >= 0; i--)
            {
                if (_groupContent[i]._groupName == groupName)
                {
                    return _groupContent[i];
                }
            }
            return null;
        }

        public int getGroupIndex(string groupName)
        {
            for (int i = _groupContent.Length - 1; i >= 0; i--)
            {
                if (_groupContent[i]._groupName == groupName)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool LoadFileText()
        {
            // Returns false without touching the current groups, so inspector-edited content
            // survives when no asset is assigned.
            if (_sourceTextFile == null)
            {
                return false;
            }
            return LoadFileText(_sourceTextFile.text);
        }

        #region LoadText

        public bool LoadFileText(string fileText)
        {
            return LoadTextLines(SplitFileLine(fileText), true);
        }

        public bool LoadTextLines(string[] lines, bool dropLastBlankLine)
        {
            int curLine = 0;
            // An empty or missing first line rejects the whole input and leaves _langType and
            // _groupContent as they were.
            if (curLine < lines.Length && lines[curLine].Length > 0)
            {
                _langType = lines[curLine];
                curLine++;
            }
            else
            {
                return false;
            }

            List<LangStringGroupContent> groupContents = new List<LangStringGroupContent>();
            LangStringGroupContent curGroup = null;
            List<string> curTexts = new List<string>();
            // Text lines seen before the first header are collected but then cleared when that
            // header arrives, so they never reach any group.
            for (; curLine < lines.Length; curLine++)
            {
                string textLine = lines[curLine];
                // A text line that really starts with '[' must be written as "\[" to avoid being
                // read as a header; FromEscapedString then drops the backslash.
                if (textLine.Length > 0 && textLine[0] == '[')
                {
                    if (curGroup != null)
                    {
                        curGroup._textArray = curTexts.ToArray();
                    }
                    curGroup = new LangStringGroupContent();
                    int bracketPos = textLine.LastIndexOf(']');
                    // "[menu]" gives "menu"; without a closing bracket, "[menu" also gives "menu".
                    // A bracket at position 0 cannot occur, because position 0 holds the opening
                    // '['.
                    curGroup._groupName = bracketPos > 0 ? textLine.Substring(1, bracketPos - 1) : textLine.Substring(1);
                    groupContents.Add(curGroup);
                    curTexts.Clear();
                }
                else
                {
                    // Only the very last line may be dropped, so a trailing blank line in the file
                    // does not add an empty string to the final group; blank lines elsewhere stay
                    // as empty entries.
                    if (dropLastBlankLine && curLine == lines.Length - 1
                        && textLine.Length == 0)
                    {
                        continue;
                    }
                    curTexts.Add(FromEscapedString(textLine));
                }
            }

            if (curGroup != null)
            {
                curGroup._textArray = curTexts.ToArray();
            }

            // Replaces all groups at once, so groups missing from the new text are gone.
            _groupContent = groupContents.ToArray();
            return true;
        }

        public string[] DumpTextLines()
        {
            List<string> lines = new List<string>();
            lines.Add(_langType);
            foreach (LangStringGroupContent group in _groupContent)
            {
                lines.Add(string.Format("[{0}]", group._groupName));
                foreach (string line in group._textArray)
                {
                    // Prefixes a backslash on lines starting with '[', matching the header test in
                    // LoadTextLines so the dump reads back with the same texts.
                    if (!string.IsNullOrEmpty(line) && line[0] == '[')
                    {
                        lines.Add("\\" + ToEscapedString(line));
                    }
                    else
                    {
                        lines.Add(ToEscapedString(line));
                    }
                }
            }

            return lines.ToArray();
        }

        #endregion
    }

    #region ConvertTextUtil

    const char charEscape = '\\';
    const string charEscapeStr = "\\";
    /// <summary>
    /// charNeedEscape and charReplaceEscape are parallel arrays: the character at an index in the
    /// first is written as a backslash plus the character at the same index in the second.
    /// </summary>
    static char[] charNeedEscape = new char[] { '\n', '\r', charEscape };
    static char[] charReplaceEscape = new char[] { 'n', 'r', charEscape };
    /// <summary>
    /// 0x1A acts as an end-of-text marker in SplitFileLine; the other two are line breaks.
    /// </summary>
    static char[] EOL_CHARS = new char[] { '\r', '\n', (char)0x1A };

    public static string ToEscapedString(string curLine)
    {
        if (string.IsNullOrEmpty(curLine))
        {
            return string.Empty;
        }
        // Lines starting with '[' still go through the loop, but '[' itself is never escaped here;
        // DumpTextLines adds that backslash.
        if (curLine[0] != '[' && curLine.IndexOfAny(charNeedEscape) < 0)
        {
            return curLine;
        }

        // Example: "a", newline, "b" becomes a, backslash, n, b; a lone backslash becomes two
        // backslashes.
        StringBuilder sb = new StringBuilder(curLine.Length + 8);
        for (int i = 0; i < curLine.Length; i++)
        {
            char c = curLine[i];
            int escapeId = Array.IndexOf(charNeedEscape, c);
            if (escapeId >= 0)
            {
                sb.Append(charEscape);
                sb.Append(charReplaceEscape[escapeId]);
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    public static string FromEscapedString(string escapedStr)
    {
        if (string.IsNullOrEmpty(escapedStr))
        {
            return string.Empty;
        }
        if (escapedStr.IndexOf(charEscape) < 0)
        {
            return escapedStr;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < escapedStr.Length; i++)
        {
            char c = escapedStr[i];
            // A trailing lone backslash has no following character and is kept as is.
            if (c == charEscape && i + 1 < escapedStr.Length)
            {
                i++;
                c = escapedStr[i];
                // An unknown escape such as backslash plus 'x' yields just 'x', dropping the
                // backslash.
                int escapeId = Array.IndexOf(charReplaceEscape, c);
                if (escapeId >= 0)
                {
                    c = charNeedEscape[escapeId];
                }
            }
            sb.Append(c);
        }
        return sb.ToString();
    }

    public static string[] SplitFileLine(string srcText)
    {
        int charIndex = 0;
        if (srcText.Length > 0 && srcText[charIndex] == '\uFEFF')
        {
            charIndex++; // 跳过 UTF-8 文件头
        }
        int eolIndex;
        // The capacity is only a size guess of about one line per 40 characters.
        List<string> lineList = new List<string>(4 + srcText.Length / 40);
        while (charIndex < srcText.Length)
        {
            eolIndex = srcText.IndexOfAny(EOL_CHARS, charIndex);
            if (eolIndex < 0)
            {
                eolIndex = srcText.Length;
            }
            if (eolIndex == charIndex)
            {
                lineList.Add(string.Empty);
            }
            else
            {
                lineList.Add(srcText.Substring(charIndex, eolIndex - charIndex));
            }
            // Text after a 0x1A character is ignored.
            if (eolIndex >= srcText.Length || srcText[eolIndex] == '\x1a')
            {
                break;
            }

            charIndex = eolIndex + 1;
            // Treats "\r\n" as one break. Example: "a\r\nb\n" gives "a" then "b"; a final break
            // adds no empty line, but "a\n\n" gives "a" and "".
            if (srcText[eolIndex] == '\r' && charIndex < srcText.Length && srcText[charIndex] == '\n')
            {
                charIndex++;
            }
        }
        return lineList.ToArray();
    }
    #endregion

    #region Instance

    /// <summary>
    /// Like defLang and the lookup methods below, this index is not range-checked, and it triggers
    /// the one-time reload first.
    /// </summary>
    public LangStringContent this[int langIndex]
    {
        get
        {
            if (autoLoadTextFile && !loadTextFileDone)
            {
                ReloadAllSourceTextFile();
            }
            return _langArray[langIndex];
        }
    }

    public LangStringContent defLang
    {
        get
        {
            if (autoLoadTextFile && !loadTextFileDone)
            {
                ReloadAllSourceTextFile();
            }
            return _langArray[_defLangIndex];
        }
    }

    public LangStringContent getContent(string langType)
    {
        if (autoLoadTextFile && !loadTextFileDone)
        {
            ReloadAllSourceTextFile();
        }
        for (int i = _langArray.Length - 1; i >= 0; i--)
        {
            if (_langArray[i]._langType == langType)
            {
                return _langArray[i];
            }
        }
        return null;
    }

    public LangStringGroupContent getGroupContent(string langType, string groupName)
    {
        if (autoLoadTextFile && !loadTextFileDone)
        {
            ReloadAllSourceTextFile();
        }
        // getContent repeats the reload check, but the flag is already set by then.
        LangStringContent langContent = getContent(langType);
        if (langContent == null)
        {
            return null;
        }
        return langContent.getGroupContent(groupName);
    }

    public int getLangIndex(string langType)
    {
        if (autoLoadTextFile && !loadTextFileDone)
        {
            ReloadAllSourceTextFile();
        }
        for (int i = _langArray.Length - 1; i >= 0; i--)
        {
            if (_langArray[i]._langType == langType)
            {
                return i;
            }
        }
        return -1;
    }

    public LangStringContent getDefLangContent()
    {
        if (autoLoadTextFile && !loadTextFileDone)
        {
            ReloadAllSourceTextFile();
        }
        return _langArray[_defLangIndex];
    }

    public LangStringGroupContent getDefLangGroupContent(string groupName)
    {
        if (autoLoadTextFile && !loadTextFileDone)
        {
            ReloadAllSourceTextFile();
        }
        LangStringContent langContent = _langArray[_defLangIndex];
        return langContent.getGroupContent(groupName);
    }

    [ContextMenu("ReloadAllSourceTextFile")]
    void ReloadAllSourceTextFile()
    {
        foreach (LangStringContent langContent in _langArray)
        {
            if (langContent._sourceTextFile != null)
            {
                langContent.LoadFileText();
            }
        }
        loadTextFileDone = true;
    }

    public LangStringContent[] _langArray;
    /// <summary>
    /// Index into _langArray used by defLang, getDefLangContent and getDefLangGroupContent.
    /// </summary>
    public int _defLangIndex;

    /// <summary>
    /// Null content is ignored; otherwise the array grows by exactly one slot per call.
    /// </summary>
    void AddLangContent(LangStringContent content)
    {
        if (content == null)
        {
            return;
        }
        if (_langArray == null)
        {
            _langArray = new LangStringContent[] { content };
        }
        else
        {
            Array.Resize(ref _langArray, _langArray.Length + 1);
            _langArray[_langArray.Length - 1] = content;
        }
    }

    /// <summary>
    /// When false, lookups use only the serialized content unless ReloadAllSourceTextFile is run
    /// from the context menu.
    /// </summary>
    public bool autoLoadTextFile = false;
    /// <summary>
    /// Private and not serialized, so it starts false in each new instance.
    /// </summary>
    bool loadTextFileDone = false;

    #endregion

}
