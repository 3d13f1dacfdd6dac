// The start: does the hosts' part through the stand-ins and prints what the grid overlays show.
using System;
using UnityEngine;
using UnityEngine.UI;
using ValheimZoneGrid;

public static class Program
{
    private static void Main()
    {
        // Adding the plugin as a component sends its Awake at once in the stub; after that, every
        // Frame.Run that Step makes runs it.
        ZoneGrid plugin = new GameObject("BepInEx").AddComponent<ZoneGrid>();
        Minimap map = GameMap();
        Step("Default settings", map);
        // Binding a section and key that are already bound returns the plugin's own entry and
        // ignores the default given here. Setting Value therefore changes what the plugin reads on
        // the next frame.
        plugin.Config.Bind("Appearance", "GridColor", default(Color), "").Value = new Color(1f, 0.5f, 0f, 0.8f);
        plugin.Config.Bind("Appearance", "LineWidthPixels", 0, "").Value = 3;
        Step("Colour and width changed", map);
        // A view of 300 by 168.75 world units keeps the 16:9 shape of the 1600 by 900 image and
        // shows less than a third of the earlier 1000-unit width.
        map.m_mapImageLarge.uvRect = View(600f, -200f, 300f, 168.75f);
        Step("Full map zoomed in", map);
        // F8 counts as pressed for this one Frame.Run only, so the next Step sees it released.
        Step("ToggleKey pressed", map, KeyCode.F8);
        Step("ToggleKey pressed again", map, KeyCode.F8);
        Minimap old = map;
        Step("New Minimap", map = GameMap());
        Step("The old Minimap", old);
        GameObject.Destroy(map.gameObject);
        Step("Minimap destroyed", map);
    }

    // As the game does: a Minimap with its full map and minimap images.
    public static Minimap NewMap(Vector2 fullSize, Rect fullView, Vector2 miniSize, Rect miniView)
    {
        Minimap minimap = new GameObject("Minimap").AddComponent<Minimap>();
        minimap.m_mapImageLarge = MapImage(fullSize, fullView);
        minimap.m_mapImageSmall = MapImage(miniSize, miniView);
        return minimap;
    }

    // A pan and zoom as a uvRect: the world area about a centre; the world is 2048 x 12 units.
    public static Rect View(float x, float y, float width, float height)
    {
        // For example, View(0, 0, 128, 128) gives x = y = 0.5 - 64 / 24576 and a width of 128 /
        // 24576, so uv 0.5 is world 0.
        return new Rect(0.5f + (x - width / 2) / 24576f, 0.5f + (y - height / 2) / 24576f, width / 24576f, height / 24576f);
    }

    private static RawImage MapImage(Vector2 size, Rect uvRect)
    {
        RawImage image = new GameObject("MapImage", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
        image.rectTransform.sizeDelta = size;
        image.uvRect = uvRect;
        return image;
    }

    /// <summary>
    /// The full map shows 1000 by 562.5 world units on 1600 by 900 pixels. The minimap shows 256
    /// units on 256 pixels, which is one unit a pixel.
    /// </summary>
    private static Minimap GameMap() => NewMap(new Vector2(1600f, 900f), View(600f, -200f, 1000f, 562.5f), new Vector2(256f, 256f), View(600f, -200f, 256f, 256f));

    private static void Step(string title, Minimap shown, params KeyCode[] keysDown)
    {
        // The frame runs before anything prints, so the output shows the state after this frame's
        // Update and LateUpdate calls.
        Frame.Run(keysDown);
        Console.WriteLine("== " + title);
        foreach (RawImage image in new[] { shown.m_mapImageLarge, shown.m_mapImageSmall })
        {
            Transform overlay = image.transform.childCount > 0 ? image.transform.GetChild(0) : null;
            Console.WriteLine(overlay == null ? "no overlay" : overlay.gameObject.name + (overlay.gameObject.activeSelf ? " shown" : " hidden"));
            for (int index = 0; overlay != null && index < overlay.childCount; index++)
            {
                RectTransform line = (RectTransform)overlay.GetChild(index);
                // Only lines active in the hierarchy print, so hidden lines and lines under a
                // hidden overlay are left out.
                if (line.gameObject.activeInHierarchy)
                    Console.WriteLine($"  {line.gameObject.name} at {line.anchoredPosition} size {line.sizeDelta} {line.gameObject.GetComponent<Image>().color}");
            }
        }
    }
}
