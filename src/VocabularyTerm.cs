/*
 * Stores one term's text in four languages as XML child elements and returns the text for the
 * language code that VOCABULARY reports.
 */
using System.Xml.Serialization;

public class VocabularyTerm
{
    [XmlElement("English")]
    public string English;
    [XmlElement("French")]
    public string French;
    [XmlElement("German")]
    public string German;
    [XmlElement("Japanese")]
    public string Japanese;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor, and the empty strings keep a language
    /// whose element is missing from coming back as null.
    /// </summary>
    public VocabularyTerm()
    {
        English = "";
        French = "";
        German = "";
        Japanese = "";
    }

    public VocabularyTerm(string englishName, string frenchName, string germanName, string japaneseName)
    {
        English = englishName;
        French = frenchName;
        German = germanName;
        Japanese = japaneseName;
    }

    public string Get()
    {
        switch (VOCABULARY.GetCurrentLangCode())
        {
            case LANGUAGE_CODE.En:
                return English;
            case LANGUAGE_CODE.Fr:
                return French;
            case LANGUAGE_CODE.De:
                return German;
            case LANGUAGE_CODE.Ja:
                return Japanese;
            // Any code outside the four listed cases falls back to English.
            default:
                return English;
        }
    }
}

public enum LANGUAGE_CODE
{
    En,
    Fr,
    De,
    Ja
}
