using OBTAVEL;
using UnityEngine;

/// <summary>
/// The language of the application. The languages available are the columns of the
/// LocalizationManager table; the first one is the main language.
/// </summary>
public static class Languages
{
    public enum Language
    {
        unknown,
        en,
        Russian,
        Chines,
        German,
        French,
        Italian,
        Polish,
        Rimian,
        Spain,
        Arabian
    }

    const string language_pref = "OBTAVELLanguage";

    static Language current;

    /// <summary>
    /// The chosen language; until one is chosen, the device's language if available, else the
    /// main language.
    /// </summary>
    public static Language GetLanguage()
    {
        if (current == Language.unknown)
        {
            Language lang = PlayerPrefs.GetString(language_pref, "").ToEnum<Language>();
            if (!IsAvailable(lang))
                lang = FromSystemLanguage(Application.systemLanguage);
            if (!IsAvailable(lang))
                lang = GetMainLanguage();
            current = lang;
            LocalizationManager.LanguageLoaded(lang);
        }
        return current;
    }

    /// <summary>
    /// Chooses an available language, saves the choice and raises
    /// LocalizationManager.OnLanguageLoaded.
    /// </summary>
    public static void SetLanguage(Language lang)
    {
        if (!IsAvailable(lang) || lang == GetLanguage())
            return;
        current = lang;
        PlayerPrefs.SetString(language_pref, lang.ToString());
        NextFrameCall.SavePrefs();
        LocalizationManager.LanguageLoaded(lang);
    }

    public static bool IsAvailable(Language lang)
    {
        return lang != Language.unknown && LocalizationManager.GetLanguages().Contains(lang);
    }

    public static Language GetMainLanguage()
    {
        var languages = LocalizationManager.GetLanguages();
        return languages.Count > 0 ? languages[0] : Language.en;
    }

    static Language FromSystemLanguage(SystemLanguage system)
    {
        switch (system)
        {
            case SystemLanguage.English: return Language.en;
            case SystemLanguage.Russian: return Language.Russian;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional: return Language.Chines;
            case SystemLanguage.German: return Language.German;
            case SystemLanguage.French: return Language.French;
            case SystemLanguage.Italian: return Language.Italian;
            case SystemLanguage.Polish: return Language.Polish;
            case SystemLanguage.Romanian: return Language.Rimian;
            case SystemLanguage.Spanish: return Language.Spain;
            case SystemLanguage.Arabic: return Language.Arabian;
            default: return Language.unknown;
        }
    }
}
