// Stands in for Unity's UI and video components. There is no renderer: a Text prints each new text
// with its GameObject's name, and the VideoPlayer has no clip to play.
namespace UnityEngine
{
    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }

    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        string shown = "";

        public string text
        {
            get { return shown; }
            set
            {
                if (shown != value)
                {
                    Debug.Log(gameObject.name + ": " + value);
                }
                shown = value;
            }
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying
        {
            get { return false; }
        }
    }
}
