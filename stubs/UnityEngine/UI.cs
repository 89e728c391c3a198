// Stand-in for the Unity engine: the uGUI pieces the scripts use (Canvas, CanvasGroup, Sprite, and the
// UnityEngine.UI MonoBehaviours Text, Image and InputField). Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Sprite : Object { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        internal override void OnAdded() => gameObject.MakeRect();
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => gameObject.MakeRect();
        internal override void OnAdded() => gameObject.MakeRect();
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }
}
