/*
 * Maps logical axis and button names to other Unity input names before querying Input, so
 * controller bindings can be remapped at runtime. The static constructor fills two maps from
 * PlayerPrefs strings, or applies device defaults when nothing is stored. Lookups fall back to the
 * requested name when it has no mapping. Setters update a map and, unless told not to, write the
 * whole map back to PlayerPrefs as "key=(value);" entries that loadDictionary parses.
 */
using UnityEngine;
using System.Collections.Generic;


/*
 * mainly used for controller remapping in projects
 * */
public static class InputMapper
{
    const string AXISMAP_KEY = "InputMapper_axis";
    const string BUTTONMAP_KEY = "InputMapper_button";

    static Dictionary<string, string> axisMap = new Dictionary<string, string>();
    static Dictionary<string, string> buttonMap = new Dictionary<string, string>();

    /// <summary>
    /// Runs once, before the first member is used. Defaults are applied with saveFlag false, so
    /// they are not stored and are chosen again on each start until a mapping is saved.
    /// </summary>
    static InputMapper()
    {
        string mapStr;
        if (!string.IsNullOrEmpty(mapStr = PlayerPrefs.GetString(AXISMAP_KEY))) {
            loadDictionary(axisMap, mapStr);
        } else {
            setDeviceDefaultAxisMap();
        }
        if (!string.IsNullOrEmpty(mapStr = PlayerPrefs.GetString(BUTTONMAP_KEY))) {
            loadDictionary(buttonMap, mapStr);
        } else {
            setDeviceDefaultButtonMap();
        }
    }

    static string ButtonMapStorage
    {
        get { return PlayerPrefs.GetString(BUTTONMAP_KEY); }
        set { PlayerPrefs.SetString(BUTTONMAP_KEY, value); }
    }


    /// <summary>
    /// An unmapped name passes through unchanged, so "Horizontal" with no entry still queries
    /// "Horizontal".
    /// </summary>
    static public string translateAxis(string axisName)
    {
        string retv;
        return axisMap.TryGetValue(axisName, out retv) ? retv : axisName;
    }

    /// <summary>
    /// Adds or overwrites the entry. Saving serializes the entire map; with saveFlag false the
    /// change lasts only for this run.
    /// </summary>
    static public void setTranslateAxis(string axisName, string targetName, bool saveFlag = true)
    {
        if (!axisMap.ContainsKey(axisName)) {
            axisMap.Add(axisName, targetName);
        } else {
            axisMap[axisName] = targetName;
        }
        if (saveFlag) {
            PlayerPrefs.SetString(AXISMAP_KEY, saveDictionary(axisMap));
        }
    }

    static public float GetAxis(string axisName)
    {
        return Input.GetAxis(translateAxis(axisName));
    }

    static public float GetAxisRaw(string axisName)
    {
        return Input.GetAxisRaw(translateAxis(axisName));
    }

    static public string translateButton(string buttonName)
    {
        string retv;
        return buttonMap.TryGetValue(buttonName, out retv) ? retv : buttonName;
    }

    static public void setTranslateButton(string buttonName, string targetName, bool saveFlag = true)
    {
        if (!buttonMap.ContainsKey(buttonName)) {
            buttonMap.Add(buttonName, targetName);
        } else {
            buttonMap[buttonName] = targetName;
        }
        if (saveFlag) {
            PlayerPrefs.SetString(BUTTONMAP_KEY, saveDictionary(buttonMap));
        }
    }

    static public bool GetButton(string buttonName)
    {
        return Input.GetButton(translateButton(buttonName));
    }

    static public bool GetButtonDown(string buttonName)
    {
        return Input.GetButtonDown(translateButton(buttonName));
    }

    static public bool GetButtonUp(string buttonName)
    {
        return Input.GetButtonUp(translateButton(buttonName));
    }


    /// <summary>
    /// Parses "Fire3=(Fire4);Fire4=(Fire5);": "=(" is found at 5, giving key "Fire3"; ");" is found
    /// at 12, giving "Fire4"; start moves to 14 for the next entry.
    /// </summary>
    static void loadDictionary(Dictionary<string, string> mapDict, string mapStr)
    {
        int start, termIdx;
        int mapStrLen = mapStr.Length;
        start = 0;
        while (start < mapStrLen)
        {
            termIdx = mapStr.IndexOf("=(", start);
            // Stops when "=(" is absent (-1) or sits at start, which would give an empty key.
            if (termIdx <= start) { break; }
            string devName = mapStr.Substring(start, termIdx - start);
            start = termIdx + 2;
            termIdx = mapStr.IndexOf(");", start);
            // A final entry without ");" takes the rest of the string as its value.
            if (termIdx < 0) { termIdx = mapStrLen; }
            string targetName = mapStr.Substring(start, termIdx - start);

            // Add throws if the stored string repeats a key.
            mapDict.Add(devName, targetName);
            start = termIdx + 2;
        }
    }

    static string saveDictionary(Dictionary<string, string> mapDict)
    {
        // An empty map saves as an empty string, which the constructor treats as nothing stored
        // and so falls back to defaults.
        if (mapDict.Count == 0) { return string.Empty; }
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
        foreach (var pair in mapDict)
        {
            sBuilder.Append(pair.Key);
            sBuilder.Append("=(");
            sBuilder.Append(pair.Value);
            sBuilder.Append(");");
        }
        return sBuilder.ToString();
    }


    //======= default settings for special devices ( in addition to OS ) ======

    static void setDeviceDefaultAxisMap()
    {
        // do nothing
    }

    static void setDeviceDefaultButtonMap()
    {
        // On a matching device model, reassigns Fire3 through Fire8 among themselves, in memory
        // only.
        if (SystemInfo.deviceModel.Contains("NVIDIA SHIELD")) {
            setTranslateButton("Fire3", "Fire4", false);
            setTranslateButton("Fire4", "Fire5", false);
            setTranslateButton("Fire5", "Fire7", false);
            setTranslateButton("Fire6", "Fire8", false);
            setTranslateButton("Fire7", "Fire3", false);
            setTranslateButton("Fire8", "Fire6", false);
        }
    }
}
