using UnityEngine;

// base of the behaviours that take their texts from the LanguageString of the current language
public abstract class LanguageUI : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
        changeLang(LanguageMgr.instance().getLangType());
    }

    protected virtual void OnDestroy()
    {
    }

    protected abstract bool changeLang(Language.LangType langType);

    protected abstract bool useLanguageString(LanguageString langString, Language.LangType langType);
}
