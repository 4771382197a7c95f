/// <summary>
/// Singleton made on the first instance() call; it casts GameConfig.GameLangVersion's numeric value
/// to LangType once then, so later changes to that setting are not picked up. getLanguagePrefix
/// always returns an empty prefix.
/// </summary>
public class LanguageMgr
{
    private static LanguageMgr _instance;

    private Language.LangType _langType;

    private LanguageMgr()
    {
        _langType = (Language.LangType)(int)GameConfig.GameLangVersion;
    }

    public static LanguageMgr instance()
    {
        if (_instance == null)
        {
            _instance = new LanguageMgr();
        }
        return _instance;
    }

    public Language.LangType getLangType()
    {
        return _langType;
    }

    // the LanguageString object of the current language is named <prefix>LanguageString
    public string getLanguagePrefix()
    {
        return string.Empty;
    }
}
