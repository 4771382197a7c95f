using UnityEngine;

// The game's texts: the persistent LanguageString "textResI" that CampMain makes from its prefab, read by group and id.
public static class TextResLang
{
    public static LanguageString textResInstance
    {
        get
        {
            if (CampMain.textResInstance == null)
            {
                GameObject obj = GameObject.Find("textResI");
                if (obj != null)
                {
                    CampMain.textResInstance = obj.GetComponent<LanguageString>();
                }
            }
            return CampMain.textResInstance;
        }
    }

    // The persistent instance when there is one, else one made from the given prefab and kept across levels.
    public static LanguageString findTextResInstance(LanguageString textRes)
    {
        if (textResInstance == null && textRes != null)
        {
            CampMain.textResInstance = Object.Instantiate(textRes) as LanguageString;
            CampMain.textResInstance.gameObject.name = "textResI";
            Object.DontDestroyOnLoad(CampMain.textResInstance.gameObject);
        }
        return textResInstance;
    }

    public static string get(GameConfig.TextResGroupEnum group, int index)
    {
        return textResInstance.defLang[(int)group][index];
    }
}
