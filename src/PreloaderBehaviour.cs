/*
 * Shows loading progress as a cursor position and a localized percentage, plus a line of free
 * text; the launcher calls SetProgress and SetExtraText on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreloaderBehaviour : MonoBehaviour
{
    public RectTransform Cursor;
    public Text ProgressText;
    public Text ExtraText;
    float lastProgress;

    void Start()
    {

    }

    void DrawProgress(float progress)
    {
        // The cursor moves along a 423-unit track; 0.5 places it at 211.5.
        Cursor.anchoredPosition = new Vector2(423 * progress, 0);
        lastProgress = progress;
        // The "..." is stripped from the localized loading word, and the percent is rounded; 0.05
        // shows 5%.
        ProgressText.text = VOCABULARY.Loading.Get().Replace("...", "") + " " + Mathf.RoundToInt(progress * 100) + "%";
    }
    public void SetExtraText(string text)
    {
        ExtraText.text = text;
    }
    public void SetProgress(float progress)
    {
        DrawProgress(progress);
    }
    void Update()
    {
    }
}
