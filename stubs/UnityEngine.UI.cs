// Stand-in for Unity's UI (UnityEngine.UI), not the real one. Nothing is drawn or clipped.
namespace UnityEngine.UI;

public abstract class Graphic : MonoBehaviour
{
    public Color color { get; set; }
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => (RectTransform)transform;
}

public sealed class Image : Graphic { }

public sealed class RawImage : Graphic
{
    public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
}

public sealed class RectMask2D : MonoBehaviour { }
