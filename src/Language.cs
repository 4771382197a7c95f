public class Language
{
    public enum LangType
    {
        ENG = 0,
        CHS,
        CHT,
        CHN,
    }

    // the name a LanguageString content is kept under (its _langType)
    public static string LangTypeToString(LangType langType)
    {
        return langType.ToString();
    }
}
