// Stand-in for the game's Minimap, not the game's code, with the sizes the plugin's comments give.
using UnityEngine;
using UnityEngine.UI;

public sealed class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public RawImage m_mapImageLarge;
    public RawImage m_mapImageSmall;
#pragma warning disable CS0414 // read by reflection
    private int m_textureSize = 2048;
    private float m_pixelSize = 12f;

    private void Awake() { instance = this; }

    private void OnDestroy() { if (instance == this) instance = null; }
}
