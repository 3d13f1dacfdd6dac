/*
 * Draws Valheim's zone boundaries as thin UI lines over both the large and the small map images.
 * Each LateUpdate reads the minimap's texture size and per-pixel world size by reflection to get
 * the world length the map texture spans. One MapLines per image owns a clipped overlay, turns the
 * image's current uvRect into a world range, and places pooled Image lines at every zone border in
 * that range. When the minimap instance disappears or is replaced, both overlays are destroyed and
 * rebuilt lazily against the new one.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimZoneGrid
{
    [BepInPlugin("se.bravedor.valheimzonegrid", "Valheim Zone Grid", "0.8.0")]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class ZoneGrid : BaseUnityPlugin
    {
        private const float ZoneSize = 64f;
        /// <summary>
        /// Borders lie at 32 + 64k world units (…, -32, 32, 96, …), so each 64-unit zone is centred
        /// on a multiple of 64.
        /// </summary>
        private const float FirstBorder = 32f;
        /// <summary>
        /// Caps lines per axis per overlay so a far zoom-out cannot create unbounded GameObjects;
        /// beyond the cap only the lowest borders are drawn.
        /// </summary>
        private const int MaxLinesPerDirection = 600;

        private ConfigEntry<bool> showGrid;
        private ConfigEntry<KeyCode> toggleKey;
        private ConfigEntry<Color> gridColor;
        private ConfigEntry<int> lineWidth;
        private ConfigEntry<float> lineWidthScale;
        private Minimap currentMap;
        private MapLines fullMapLines;
        private MapLines miniMapLines;

        /// <summary>
        /// Null if the field is absent; LateUpdate then does nothing, since the grid cannot be
        /// aligned without both values.
        /// </summary>
        private static readonly FieldInfo TextureSizeField = typeof(Minimap).GetField("m_textureSize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo PixelSizeField = typeof(Minimap).GetField("m_pixelSize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        private void Awake()
        {
            showGrid = Config.Bind("General", "ShowGrid", true, "Show the zone grid on both maps.");
            toggleKey = Config.Bind("General", "ToggleKey", KeyCode.F8, "Toggle grid visibility.");
            gridColor = Config.Bind("Appearance", "GridColor", new Color(1f, 1f, 1f, 0.45f), "Grid line color and alpha; updates live.");
            lineWidth = Config.Bind("Appearance", "LineWidthPixels", 1, new ConfigDescription("Base line thickness in Valheim map texture pixels, multiplied by LineWidthScale; updates live.", new AcceptableValueRange<int>(1, 4)));
            lineWidthScale = Config.Bind("Appearance", "LineWidthScale", 0.35f, new ConfigDescription("Scale line thickness relative to one Valheim map-texture pixel. Try 0.25 to 0.5 to match visible terrain pixels; updates live.", new AcceptableValueRange<float>(0.1f, 2f)));

            if (TextureSizeField == null || PixelSizeField == null)
                Logger.LogError("Could not find Valheim Minimap texture/pixel size fields. Grid cannot align to world coordinates.");
        }

        private void Update()
        {
            // Flipping the config entry itself means the same value both drives Refresh and stays
            // in the config.
            if (Input.GetKeyDown(toggleKey.Value))
                showGrid.Value = !showGrid.Value;
        }

        private void LateUpdate()
        {
            Minimap map = Minimap.instance;
            // With no minimap, any existing overlays are torn down so they do not outlive the
            // images they were parented to.
            if (map == null) { DestroyViews(); return; }
            if (TextureSizeField == null || PixelSizeField == null) return;

            // A new Minimap instance has new images, so overlays built on the old ones are
            // discarded first.
            if (currentMap != map)
            {
                DestroyViews();
                currentMap = map;
            }

            // Each overlay is created separately because either image may be missing on a given
            // frame.
            if (fullMapLines == null && map.m_mapImageLarge != null)
                fullMapLines = new MapLines(map.m_mapImageLarge, "ZoneGrid_Full");
            if (miniMapLines == null && map.m_mapImageSmall != null)
                miniMapLines = new MapLines(map.m_mapImageSmall, "ZoneGrid_Mini");

            int textureSize;
            float pixelSize;
            try
            {
                // Convert accepts whichever numeric type the fields hold; a failure is logged and
                // the frame skipped, so it repeats each frame while the failure lasts.
                textureSize = Convert.ToInt32(TextureSizeField.GetValue(map));
                pixelSize = Convert.ToSingle(PixelSizeField.GetValue(map));
            }
            catch (Exception exception)
            {
                Logger.LogError("Failed to read Valheim map scale: " + exception.Message);
                return;
            }

            if (textureSize <= 0 || pixelSize <= 0f) return;
            // World units covered by uv 0..1, e.g. 2048 texels × 12 units = 24576.
            float worldLength = textureSize * pixelSize;

            if (fullMapLines != null)
                fullMapLines.Refresh(showGrid.Value, gridColor.Value, lineWidth.Value, lineWidthScale.Value, worldLength, textureSize);
            if (miniMapLines != null)
                miniMapLines.Refresh(showGrid.Value, gridColor.Value, lineWidth.Value, lineWidthScale.Value, worldLength, textureSize);
        }

        private void DestroyViews()
        {
            if (fullMapLines != null) fullMapLines.Dispose();
            if (miniMapLines != null) miniMapLines.Dispose();
            fullMapLines = null;
            miniMapLines = null;
            currentMap = null;
        }

        private void OnDestroy() { DestroyViews(); }

        /// <summary>
        /// Owns one overlay under a map image and two pools of line Images, one per axis, reused
        /// across frames.
        /// </summary>
        private sealed class MapLines
        {
            private readonly RawImage mapImage;
            private readonly RectTransform root;
            private readonly List<Image> vertical = new List<Image>();
            private readonly List<Image> horizontal = new List<Image>();

            internal MapLines(RawImage image, string objectName)
            {
                mapImage = image;
                // RectMask2D clips lines to the map image's rect, so lines may overshoot its
                // edges.
                GameObject gameObject = new GameObject(objectName, typeof(RectTransform), typeof(RectMask2D));
                root = (RectTransform)gameObject.transform;
                root.SetParent(image.rectTransform, false);
                // Zero offsets with full anchors make the overlay match the parent image rect
                // exactly.
                root.anchorMin = Vector2.zero;
                root.anchorMax = Vector2.one;
                root.offsetMin = Vector2.zero;
                root.offsetMax = Vector2.zero;
                root.localScale = Vector3.one;
                // Last sibling so the overlay renders above the image's other children.
                root.SetAsLastSibling();
            }

            internal void Refresh(bool enabled, Color color, int mapPixels, float widthScale, float worldLength, int textureSize)
            {
                if (root == null || mapImage == null) return;
                // Deactivating the root hides every line at once without touching the pools.
                if (root.gameObject.activeSelf != enabled) root.gameObject.SetActive(enabled);
                if (!enabled || !mapImage.gameObject.activeInHierarchy) return;

                Rect uv = mapImage.uvRect;
                Rect rect = root.rect;
                // Guards the divisions by uv size here and by (maxUv - minUv) in DrawAxis.
                if (Mathf.Abs(uv.width) < 0.000001f || Mathf.Abs(uv.height) < 0.000001f || rect.width < 1f || rect.height < 1f) return;

                // One texel spans rect.width / (|uv.width| × textureSize) UI units; e.g. 1000 /
                // (0.1 × 2048) ≈ 4.88, times 1 × 0.35 gives about 1.71 units.
                float thicknessU = (mapPixels * widthScale) * rect.width / (Mathf.Abs(uv.width) * textureSize);
                float thicknessV = (mapPixels * widthScale) * rect.height / (Mathf.Abs(uv.height) * textureSize);
                int usedVertical = DrawAxis(vertical, true, uv.xMin, uv.xMax, rect.width, worldLength, thicknessU, color);
                int usedHorizontal = DrawAxis(horizontal, false, uv.yMin, uv.yMax, rect.height, worldLength, thicknessV, color);
                HideUnused(vertical, usedVertical);
                HideUnused(horizontal, usedHorizontal);
            }

            private int DrawAxis(List<Image> lines, bool isVertical, float minUv, float maxUv, float extent, float worldLength, float thickness, Color color)
            {
                // uv 0.5 is world 0; e.g. uv 0.4..0.6 over 24576 units gives -2457.6..2457.6,
                // firstIndex ceil(-38.9) = -38 and lastIndex floor(37.9) = 37, so 76 lines from
                // -2400 to 2400.
                float firstWorld = (minUv - 0.5f) * worldLength;
                float secondWorld = (maxUv - 0.5f) * worldLength;
                // Min/max keeps the range ordered when the uvRect is flipped.
                float low = Mathf.Min(firstWorld, secondWorld);
                float high = Mathf.Max(firstWorld, secondWorld);
                int firstIndex = Mathf.CeilToInt((low - FirstBorder) / ZoneSize);
                int lastIndex = Mathf.FloorToInt((high - FirstBorder) / ZoneSize);
                int count = Mathf.Min(Mathf.Max(0, lastIndex - firstIndex + 1), MaxLinesPerDirection);

                for (int index = 0; index < count; index++)
                {
                    float world = FirstBorder + (firstIndex + index) * ZoneSize;
                    float uv = 0.5f + world / worldLength;
                    // Offset from the rect centre, matching the centred anchors and pivot; using
                    // minUv and maxUv rather than low and high mirrors positions correctly for a
                    // flipped uvRect.
                    float position = ((uv - minUv) / (maxUv - minUv) - 0.5f) * extent;
                    Image image = GetLine(lines, index, isVertical);
                    RectTransform lineRect = image.rectTransform;
                    lineRect.anchoredPosition = isVertical ? new Vector2(position, 0f) : new Vector2(0f, position);
                    // The extra 2 units make each line reach past both edges; the mask trims it.
                    lineRect.sizeDelta = isVertical ? new Vector2(thickness, root.rect.height + 2f) : new Vector2(root.rect.width + 2f, thickness);
                    image.color = color;
                    if (!image.gameObject.activeSelf) image.gameObject.SetActive(true);
                }
                return count;
            }

            private Image GetLine(List<Image> pool, int index, bool isVertical)
            {
                // DrawAxis asks for indices 0..count-1 in order, so the pool only ever grows by
                // appending.
                if (index < pool.Count) return pool[index];
                GameObject lineObject = new GameObject(isVertical ? "VerticalZoneBoundary" : "HorizontalZoneBoundary", typeof(RectTransform), typeof(Image));
                RectTransform lineRect = (RectTransform)lineObject.transform;
                lineRect.SetParent(root, false);
                lineRect.anchorMin = lineRect.anchorMax = new Vector2(0.5f, 0.5f);
                lineRect.pivot = new Vector2(0.5f, 0.5f);
                Image image = lineObject.GetComponent<Image>();
                // Lines must not intercept clicks meant for the map.
                image.raycastTarget = false;
                pool.Add(image);
                return image;
            }

            private static void HideUnused(List<Image> pool, int count)
            {
                // Pool entries are hidden rather than destroyed, so the pool never shrinks; the
                // null check skips lines Unity has already destroyed.
                for (int index = count; index < pool.Count; index++)
                    if (pool[index] != null && pool[index].gameObject.activeSelf) pool[index].gameObject.SetActive(false);
            }

            internal void Dispose()
            {
                // Destroying the root also destroys every pooled line, which are its children.
                if (root != null) UnityEngine.Object.Destroy(root.gameObject);
            }
        }
    }
}
