/*
 * Keeps one instance alive across scenes that holds character tables loaded from text assets, and
 * maps characters between the CHS and CHT tables by position. Start loads a shared table and two
 * pairs of parallel arrays: one pair is searched by its CHS side and the other by its CHT side.
 * Every array that is searched must be sorted for Array.BinarySearch to find entries. available
 * reports whether a character is already in the shared table or in the table for the current
 * GameConfig.GameLangVersion. translate(string) uses that test to choose which characters to pass
 * to translate(char), which returns the partner array's entry at the same index.
 */
using System;
using System.Text;
using UnityEngine;

public class GameLangTranslator : MonoBehaviour
{
    public TextAsset _share;
    public TextAsset _chsSortByChs;
    public TextAsset _chtSortByChs;
    public TextAsset _chsSortByCht;
    public TextAsset _chtSortByCht;

    /// <summary>
    /// The single live instance. Every static method reads its tables through it, and while it is
    /// null they report nothing as available or translatable.
    /// </summary>
    static GameLangTranslator _instance = null;

    char[] _shareArray = null;
    char[] _chsSortByChsArray = null;
    char[] _chtSortByChsArray = null;
    char[] _chsSortByChtArray = null;
    char[] _chtSortByChtArray = null;

    void Start()
    {
        // A later copy destroys its own GameObject, so the tables loaded by the first instance
        // stay in use across scene loads.
        if (_instance != null)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }

        GameObject.DontDestroyOnLoad(this.gameObject);

        _instance = this;
        
        if (_share != null)
        {
            _shareArray = _share.text.ToCharArray();
        }
        if ( _chsSortByChs != null && _chtSortByChs != null)
        {
            // Each pair is parallel: the character at index i in one text maps to index i in the
            // other. A length mismatch is only logged, and both arrays are still loaded.
            if (_chsSortByChs.text.Length != _chtSortByChs.text.Length)
            {
                Debug.Log("CHS: " + _chsSortByChs.text.Length);
                Debug.Log("CHT: " + _chtSortByChs.text.Length);
                Debug.Log("not correct translator lang textasset");
            }
            _chsSortByChsArray = _chsSortByChs.text.ToCharArray();
            _chtSortByChsArray = _chtSortByChs.text.ToCharArray();
        }
        if (_chsSortByCht != null && _chtSortByCht != null)
        {
            if (_chsSortByCht.text.Length != _chtSortByCht.text.Length)
            {
                Debug.Log("CHS: " + _chsSortByCht.text.Length);
                Debug.Log("CHT: " + _chtSortByCht.text.Length);
                Debug.Log("not correct translator lang textasset");
            }
            _chsSortByChtArray = _chsSortByCht.text.ToCharArray();
            _chtSortByChtArray = _chtSortByCht.text.ToCharArray();
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static field, so destroying a duplicate in Start
        // leaves the live instance in place.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// ignoreShareArray skips the shared table, so only the table for the current version decides.
    /// Versions other than CHS, CHN and CHT give false whenever the shared table does not match.
    /// </summary>
    public static bool available(char input, bool ignoreShareArray)
    {
        if (_instance == null)
        {
            return false;
        }

        int index = -1;
        if (_instance._shareArray != null && ignoreShareArray == false)
        {
            index = Array.BinarySearch(_instance._shareArray, input);
            if (index >= 0 && index < _instance._shareArray.Length)
            {
                return true;
            }
        }

        // CHN is handled the same way as CHS, both here and in translate(char).
        if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHS ||
            GameConfig.GameLangVersion == GameConfig.LangVersion.CHN)
        {
            if (_instance._chsSortByChsArray == null)
            {
                return false;
            }
            index = Array.BinarySearch(_instance._chsSortByChsArray, input);
            return (index >= 0 && index < _instance._chsSortByChsArray.Length);
        }
        else if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHT)
        {
            if (_instance._chtSortByChtArray == null)
            {
                return false;
            }
            index = Array.BinarySearch(_instance._chtSortByChtArray, input);
            return (index >= 0 && index < _instance._chtSortByChtArray.Length);
        }

        return false;
    }

    /// <summary>
    /// Returns '\0' when there is no mapping, including when any of the four arrays is missing. For
    /// CHS or CHN it finds the input in the sorted CHT array and returns the CHS character at the
    /// same index. For CHT it goes the other way, through the pair sorted by CHS.
    /// </summary>
    public static char translate(char input)
    {
        if (_instance == null || 
            _instance._chsSortByChsArray == null || 
            _instance._chtSortByChsArray == null || 
            _instance._chsSortByChtArray == null || 
            _instance._chtSortByChtArray == null)
        {
            return '\0';
        }

        int index = 0;

        if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHS || 
            GameConfig.GameLangVersion == GameConfig.LangVersion.CHN)
        {
            // For example, if the input sits at index 5 of _chtSortByChtArray, the result is
            // _chsSortByChtArray[5].
            index = Array.BinarySearch(_instance._chtSortByChtArray, input);
            if (index < 0 || index >= _instance._chtSortByChtArray.Length)
            {
                return '\0';
            }
            return _instance._chsSortByChtArray[index];
        }
        else if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHT)
        {
            index = Array.BinarySearch(_instance._chsSortByChsArray, input);
            if (index < 0 || index >= _instance._chsSortByChsArray.Length)
            {
                return '\0';
            }
            return _instance._chtSortByChsArray[index];
        }

        return '\0';
    }

    /// <summary>
    /// Null or empty input is returned unchanged. Characters that are already available, the shared
    /// table included, are copied as they are. The rest are translated, and those with no mapping
    /// keep the original character, so the output is as long as the input.
    /// </summary>
    public static string translate(string input)
    {
        if (input == null || input.Length == 0)
        {
            return input;
        }

        StringBuilder buf = new StringBuilder();
        char c, t = '\0';

        foreach (char c1 in input)
        {
            c = c1;
            if (available(c, false) == false)
            {
                t = translate(c);
                if (t != '\0')
                {
                    buf.Append(t);
                }
                else
                {
                    buf.Append(c);
                }
            }
            else
            {
                buf.Append(c);
            }
        }
        return buf.ToString();
    }

}
