/*
 * On Start, sets the Text on the same object to one of four inspector strings chosen by the
 * current language code, falling back to English when that string is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslateBehaviour : MonoBehaviour
{
    [TextArea(3, 10)]
    public string Eng = "";
    [TextArea(3, 10)]
    public string Fr = "";
    [TextArea(3, 10)]
    public string De = "";
    [TextArea(3, 10)]
    public string Jp = "";
    string current = "";
    public void Start()
    {
        GetComponent<Text>().text = GetLocalizedText();
    }

    public string GetLocalizedText()
    {
        // An unrecognized code selects the French string; the empty check below can still turn it
        // into English.
        switch (VOCABULARY.GetCurrentLangCode())
        {
            case LANGUAGE_CODE.En:
                current = Eng;
                break;
            case LANGUAGE_CODE.Fr:
                current = Fr;
                break;
            case LANGUAGE_CODE.De:
                current = De;
                break;
            case LANGUAGE_CODE.Ja:
                current = Jp;
                break;
            default:
                current = Fr;
                break;
        }

        if (current == "")
        {
            current = Eng;
        }
        // "|||" in the inspector text marks a line break.
        current = current.Replace("|||","\n");

        return current;
    }
}
