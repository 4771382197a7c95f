public class Language
{
    public enum LangType
    {
        ENG = 0,
        CHS,
        CHT,
        CHN,
    }

    // text groups read through Language (the names of the generals are the Char group)
    public enum LanguageId
    {
        TactyicsName = GameConfig.TextResGroupEnum.Char,
    }

    // the name a LanguageString content is kept under (its _langType)
    public static string LangTypeToString(LangType langType)
    {
        return langType.ToString();
    }
}
