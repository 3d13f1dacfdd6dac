/*
 * Checks the zone grid overlays by driving the plugin through the stub frame loop. Each test gets
 * a fresh host GameObject carrying the plugin and a fresh Minimap, then runs Frame.Run and changes
 * settings through Config.Bind or a map image's uvRect. It reads the lines back from the overlay,
 * which is each image's first child, and works the expected positions and thicknesses from the
 * view and image sizes in the class comment. Dispose destroys the host so that the next frame
 * drops this plugin from the static live list that every test shares; otherwise a later test's
 * frames would run it too.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ValheimZoneGrid;
using Xunit;

// Joined as the start joins the plugin. The full map, 600 x 300, shows x -20..280 (25 pixels of 12
// world units) and y -300..0; the minimap, 200 x 200, -64..64.
public sealed class ZoneGridTests : IDisposable
{
    /// <summary>
    /// These are the names the overlay gives its vertical and horizontal lines, and AssertLines
    /// lays out its expectations by which one it receives.
    /// </summary>
    private const string V = "VerticalZoneBoundary", H = "HorizontalZoneBoundary";
    private readonly GameObject host = new GameObject("host");
    private readonly ZoneGrid plugin;
    /// <summary>
    /// Field initialisers run before the constructor body, so the Minimap already exists when the
    /// plugin is added and sent Awake.
    /// </summary>
    private Minimap map = NewMap();

    public ZoneGridTests() { plugin = host.AddComponent<ZoneGrid>(); }

    public void Dispose() { GameObject.Destroy(host); }

    private RawImage Full => map.m_mapImageLarge;

    private Image FirstLine => Shown(Full, V)[0].gameObject.GetComponent<Image>();

    private static Minimap NewMap() => Program.NewMap(new Vector2(600f, 300f), Program.View(130f, -150f, 300f, 300f), new Vector2(200f, 200f), Program.View(0f, 0f, 128f, 128f));

    private static RectTransform[] Shown(RawImage image, string name)
    {
        // This throws if the image has no child yet, so every test runs a frame before reading
        // lines.
        Transform overlay = image.transform.GetChild(0);
        return Enumerable.Range(0, overlay.childCount).Select(index => (RectTransform)overlay.GetChild(index)).Where(line => line.gameObject.activeInHierarchy && line.gameObject.name == name).ToArray();
    }

    private static int Overlays(Minimap minimap) => minimap.m_mapImageLarge.transform.childCount + minimap.m_mapImageSmall.transform.childCount;

    // Lines at the positions, the thickness wide, and across the map with 2 to spare.
    private static void AssertLines(RawImage image, string name, float thickness, params float[] positions)
    {
        Vector2 side = image.rectTransform.sizeDelta;
        // For the full map's vertical line at -196, this expects (-196, 0, 8.4, 302), since the
        // image is 300 pixels tall.
        float[] expected = positions.SelectMany(at => name == V ? new[] { at, 0f, thickness, side.y + 2f } : new[] { 0f, at, side.x + 2f, thickness }).ToArray();
        float[] actual = Shown(image, name).SelectMany(line => new[] { line.anchoredPosition.x, line.anchoredPosition.y, line.sizeDelta.x, line.sizeDelta.y }).ToArray();
        // Count and order must match as well, within a 0.01 tolerance.
        Assert.Equal(expected, actual, (e, a) => Math.Abs(e - a) < 0.01f);
    }

    [Fact]
    public void Load_FirstFrameDrawsInTheDefaultColourAndThickness()
    {
        Frame.Run();
        // 0.35 x 600 / 25
        Assert.Equal(8.4f, FirstLine.rectTransform.sizeDelta.x, 0.01f);
        Assert.Equal(new Color(1f, 1f, 1f, 0.45f), FirstLine.color);
    }

    [Fact]
    public void Grid_LinesSitAtTheBordersInsideEachMapsView()
    {
        Frame.Run();
        // x holds 32..224, at 2 (x + 20) - 300; y holds -288..-32, at y + 150.
        AssertLines(Full, V, 8.4f, -196f, -68f, 60f, 188f);
        // Borders fall every 64 world units. The 300-pixel height spread over 25 map pixels gives
        // 12 pixels each, so the lines are 0.35 x 12 = 4.2 thick.
        AssertLines(Full, H, 4.2f, -138f, -74f, -10f, 54f, 118f);
        // -32 and 32 at 200 x / 128, 0.35 x 200 / (128 / 12) thick
        AssertLines(map.m_mapImageSmall, V, 6.5625f, -50f, 50f);
        AssertLines(map.m_mapImageSmall, H, 6.5625f, -50f, 50f);
    }

    [Fact]
    public void ToggleKey_HidesAndShowsTheOverlays()
    {
        Frame.Run();
        Frame.Run(KeyCode.F8);
        // While the overlays are hidden, no line under them is active in the hierarchy.
        Assert.Equal(0, Shown(Full, V).Length + Shown(map.m_mapImageSmall, H).Length);
        Frame.Run(KeyCode.F8);
        Assert.Equal(4 + 2, Shown(Full, V).Length + Shown(map.m_mapImageSmall, H).Length);
    }

    [Fact]
    public void LiveSettings_ApplyOnTheNextFrame()
    {
        Frame.Run();
        // Binding an existing section and key returns the plugin's own entry, so these writes
        // reach it, and the defaults given are ignored.
        plugin.Config.Bind("Appearance", "GridColor", default(Color), "").Value = new Color(1f, 0f, 0f, 1f);
        plugin.Config.Bind("Appearance", "LineWidthPixels", 0, "").Value = 3;
        plugin.Config.Bind("Appearance", "LineWidthScale", 0f, "").Value = 0.5f;
        Frame.Run();
        // 3 x 0.5 x 600 / 25
        Assert.Equal(36f, FirstLine.rectTransform.sizeDelta.x, 0.01f);
        Assert.Equal(new Color(1f, 0f, 0f, 1f), FirstLine.color);
        plugin.Config.Bind("General", "ShowGrid", true, "").Value = false;
        Frame.Run();
        Assert.Empty(Shown(Full, V));
    }

    [Fact]
    public void MapLifecycle_OverlaysFollowTheMinimapAndThePlugin()
    {
        Frame.Run();
        Minimap old = map;
        map = NewMap();
        Frame.Run();
        // The old map's overlays are gone one frame after the new Minimap appears.
        Assert.Equal(0, Overlays(old));
        Assert.Equal(4 + 2, Shown(Full, V).Length + Shown(map.m_mapImageSmall, V).Length);
        GameObject.Destroy(map.gameObject);
        Frame.Run();
        Assert.Equal(0, Overlays(map));
        map = NewMap();
        Frame.Run();
        GameObject.Destroy(host);
        // Nothing runs a frame before this assertion, so the overlays go as soon as the host is
        // destroyed.
        Assert.Equal(0, Overlays(map));
    }

    [Fact]
    public void Views_FlippedZoomedInOrFarOut()
    {
        Full.uvRect = Program.View(130f, -150f, -300f, 300f);
        Frame.Run();
        // A negative width mirrors the view, so the same lines come back negated and in reverse
        // order.
        AssertLines(Full, V, 8.4f, 196f, 68f, -60f, -188f);
        // x 100..200 holds 160 alone, at 600 (160 - 100) / 100 - 300; the other pooled lines hide.
        Full.uvRect = Program.View(150f, -150f, 100f, 300f);
        Frame.Run();
        // 100 world units are 100 / 12 map pixels spread over 600 pixels, which is 72 pixels each,
        // so the line is 0.35 x 72 = 25.2 thick.
        AssertLines(Full, V, 25.2f, 60f);
        // No line is destroyed when fewer are needed: the first frame's 4 vertical and 5
        // horizontal lines are still the overlay's 9 children.
        Assert.Equal(4 + 5, Full.transform.GetChild(0).childCount);
        // x -24576..24576 holds 768 borders, capped at 600; y -12288..12288 holds 384.
        Full.uvRect = new Rect(-0.5f, 0f, 2f, 1f);
        Frame.Run();
        Assert.Equal(new[] { 600, 384 }, new[] { Shown(Full, V).Length, Shown(Full, H).Length });
    }

    [Theory]
    [InlineData("uvRect")]
    [InlineData("inactive")]
    [InlineData("m_textureSize")]
    [InlineData("m_pixelSize")]
    public void Guards_LayNothingOut(string guard)
    {
        Frame.Run();
        Image line = FirstLine;
        if (guard == "uvRect") Full.uvRect = new Rect(0.5f, 0.5f, 0f, 0.01f);
        if (guard == "inactive") Full.gameObject.SetActive(false);
        // This sets a private Minimap field by reflection, putting 0f in the pixel size and an int
        // 0 in the texture size so that each matches its field's type.
        if (guard.StartsWith("m_")) typeof(Minimap).GetField(guard, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, guard == "m_pixelSize" ? 0f : (object)0);
        plugin.Config.Bind("Appearance", "GridColor", default(Color), "").Value = new Color(1f, 0f, 0f, 1f);
        Frame.Run();
        // The first line stays shown and keeps the default colour, so under any one guard the
        // frame changed nothing on it.
        Assert.True(line.gameObject.activeSelf);
        Assert.Equal(new Color(1f, 1f, 1f, 0.45f), line.color);
    }
}
