/*
 * Holds the launcher's fixed messages, each a VocabularyTerm given its English, French, German and
 * Japanese text in that order, and works out which of those languages the user gets.
 * GetCurrentLangCode maps the system language to a LANGUAGE_CODE, and GetCurrentWebLangCode turns
 * that code into the lowercase string the web service takes.
 */
using UnityEngine;

public static class VOCABULARY
{
    public static VocabularyTerm Loading = new VocabularyTerm("Loading...", "Chargement...", "Laden...", "読み込み中...");
    public static VocabularyTerm SSLError = new VocabularyTerm(
        "A secure connection to the server could not be made.",
        "Impossible d'établir une connexion sécurisée avec le serveur.",
        "Es konnte keine sichere Verbindung zum Server hergestellt werden.",
        "サーバーとの安全な接続を確立できませんでした。");
    public static VocabularyTerm NoInternetTitle = new VocabularyTerm("No internet connection", "Pas de connexion Internet", "Keine Internetverbindung", "インターネットに接続されていません");
    public static VocabularyTerm ContactMelvotra = new VocabularyTerm(
        "If this goes on, please contact support.",
        "Si le problème persiste, veuillez contacter le support.",
        "Wenn das Problem weiterhin besteht, wenden Sie sich bitte an den Support.",
        "問題が続く場合は、サポートまでお問い合わせください。");

    public static LANGUAGE_CODE GetCurrentLangCode()
    {
        // Any language not listed here, such as Spanish, falls to the default branch and gets
        // English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                return LANGUAGE_CODE.Fr;
            case SystemLanguage.German:
                return LANGUAGE_CODE.De;
            case SystemLanguage.Japanese:
                return LANGUAGE_CODE.Ja;
            default:
                return LANGUAGE_CODE.En;
        }
    }

    /// <summary>
    /// The current language as the web service's langCode field takes it: "en", "fr", "de" or "ja".
    /// </summary>
    public static string GetCurrentWebLangCode()
    {
        // Relies on the enum member names matching the service's codes: Ja becomes "ja" and En
        // becomes "en", so renaming a member changes what is sent.
        return GetCurrentLangCode().ToString().ToLowerInvariant();
    }
}
