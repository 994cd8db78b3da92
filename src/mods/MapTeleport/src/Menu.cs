using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Elrivia.MapTeleport
{
    // The card offered on the large map: the clicked point's coordinates and
    // a button that teleports there.
    internal static class Menu
    {
        const float W = 260f;
        const float H = 48f; // coords text left, the teleport pill at the right edge

        static RectTransform _root; // child of the large map's root, so it follows the map
        static Vector3 _target;
        static Minimap _map;
        internal static bool IsOpen => _root != null && _root.gameObject.activeSelf;

        internal static void Open(Minimap map, Vector3 world)
        {
            // Only one card exists at a time; reopening rebuilds it with the new point rather than
            // reusing the old one.
            Destroy();
            _map = map;
            _target = world;
            Build(map, world);
            // Place the card just right of and below the cursor, kept inside
            // the parent's rect.
            var parent = (RectTransform)_root.parent;
            Canvas canvas = parent.GetComponentInParent<Canvas>();
            // An overlay canvas needs a null camera for the screen-to-local conversion; the other
            // render modes need the canvas's own camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, ZInput.pointerPosition, cam, out Vector2 local);
            Rect r = parent.rect;
            // The pivot is top-left, so the card spans x to x+W; the upper bound keeps its right
            // edge 4 px inside the parent.
            local.x = Mathf.Clamp(local.x + 8f, r.xMin + 4f, r.xMax - W - 4f);
            // The card hangs H below its top edge, so the top must stay at least H+4 above the
            // parent's bottom.
            local.y = Mathf.Clamp(local.y - 8f, r.yMin + H + 4f, r.yMax - 4f);
            _root.anchoredPosition = local;
        }

        internal static void Close()
        {
            // Hiding keeps the object, but IsOpen turns false; the next Open destroys it anyway.
            if (_root != null) _root.gameObject.SetActive(false);
        }

        internal static void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
            // Unity destroys objects late, so clearing the field is what makes IsOpen false at
            // once.
            _root = null;
        }

        // ---------------------------------------------------------------- UI

        // Colours, fonts and sprites come from the Look type when it's there;
        // otherwise vanilla fallbacks are used.
        static void Build(Minimap map, Vector3 world)
        {
            bool elrivia = ElriviaLook.On;
            TMP_FontAsset fontR = map.m_biomeNameLarge != null ? map.m_biomeNameLarge.font : TMP_Settings.defaultFontAsset;
            Color glass = ElriviaLook.Color("glass", new Color(0.09f, 0.09f, 0.10f, 0.94f));
            Color line = ElriviaLook.Color("glassLine", new Color(1f, 1f, 1f, 0.15f));
            Color raised = ElriviaLook.Color("raised2", new Color(0.20f, 0.20f, 0.22f, 1f));
            Color dim = ElriviaLook.Color("dim", new Color(0.75f, 0.75f, 0.78f));

            var rootGo = new GameObject("MapTeleportCard", typeof(RectTransform));
            _root = (RectTransform)rootGo.transform;
            _root.SetParent(map.m_largeRoot.transform, false);
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);
            _root.pivot = new Vector2(0f, 1f); // top-left, at the cursor
            _root.sizeDelta = new Vector2(W, H);

            // always draw above other panels and pins
            var canvas = rootGo.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            // A high order within Unity's 16-bit sorting range.
            canvas.sortingOrder = 32500;
            // A nested canvas with its own sorting needs its own raycaster, or the button gets no
            // clicks.
            rootGo.AddComponent<GraphicRaycaster>();

            // Boxed before any other child exists, so the box's layers stay at the back.
            Box(_root, glass, line, 10, elrivia);

            // coordinates: read-only, mono, dim
            TextMeshProUGUI coords = Text(_root, $"x {world.x:0} · z {world.z:0}",
                ElriviaLook.Font("mono", fontR), 12f, dim);
            Place(coords.rectTransform, 12f, 0f, 120f, H);
            coords.alignment = TextAlignmentOptions.MidlineLeft;

            // The teleport action, right: the wood portal's icon in an 18 px
            // box at (8,7) of a 32 px pill, white caption to its right.
            TextMeshProUGUI act = Text(null, "Teleport here", ElriviaLook.Font("medium", fontR), 12.5f, Color.white);
            // For example, an 80 px caption gives 32 + 80 + 12 = 124 px.
            float actW = 32f + act.GetPreferredValues().x + 12f; // pill width from the game's own text metrics
            var btnGo = new GameObject("Teleport", typeof(RectTransform));
            var btn = (RectTransform)btnGo.transform;
            btn.SetParent(_root, false);
            // Right-aligned with an 8 px margin; y 8 centres the 32 px pill in the 48 px card.
            Place(btn, W - 8f - actW, 8f, actW, 32f);
            Image btnBg = Box(btn, raised, line, 8, elrivia);
            var click = btnGo.AddComponent<Button>();
            click.targetGraphic = btnBg;
            var c = click.colors;
            // The tint multiplies the fill colour, so values above 1 brighten it on hover.
            c.highlightedColor = new Color(1.25f, 1.25f, 1.25f);
            c.pressedColor = new Color(0.85f, 0.85f, 0.85f);
            // White so the button does not stay tinted after a click leaves it selected.
            c.selectedColor = Color.white;
            click.colors = c;
            click.onClick.AddListener(Teleport);

            // A missing scene, prefab or Piece yields no icon; the caption is still placed at 32.
            Sprite portalIcon = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("portal_wood")?.GetComponent<Piece>()?.m_icon : null;
            if (portalIcon != null)
            {
                Image icon = Img(btn, portalIcon, Color.white);
                icon.preserveAspect = true;
                // (32 - 18) / 2 = 7 centres the icon vertically.
                Place(icon.rectTransform, 8f, 7f, 18f, 18f);
            }
            act.transform.SetParent(btn, false);
            Place(act.rectTransform, 32f, 0f, actW - 32f, 32f);
            act.alignment = TextAlignmentOptions.MidlineLeft;
        }

        /// <summary>
        /// Returns the fill image, which the teleport button uses as its target graphic.
        /// </summary>
        static Image Box(RectTransform parent, Color fill, Color line, int radius, bool elrivia)
        {
            // With the Look type: a ring sprite behind a rounded fill;
            // otherwise a plain tinted box.
            Sprite ring = elrivia ? ElriviaLook.Ring(radius) : null;
            if (ring != null) // hairline border: a tinted frame ring behind the fill
            {
                Image b = Img(parent, ring, line);
                b.type = Image.Type.Sliced;
                b.rectTransform.anchorMin = Vector2.zero; b.rectTransform.anchorMax = Vector2.one;
                b.rectTransform.offsetMin = b.rectTransform.offsetMax = Vector2.zero;
            }
            // With no sprite, the Image draws a solid rectangle in the fill colour.
            Image img = Img(parent, elrivia ? ElriviaLook.Rounded(radius) : null, fill);
            img.type = Image.Type.Sliced;
            img.raycastTarget = true; // swallow clicks so confirming never hits the map and deselects
            img.rectTransform.anchorMin = Vector2.zero;
            img.rectTransform.anchorMax = Vector2.one;
            img.rectTransform.offsetMin = img.rectTransform.offsetMax = Vector2.zero;
            // Moves the fill before the ring, so the fill draws first and the ring draws over it.
            if (ring != null) img.transform.SetAsFirstSibling();
            return img;
        }

        static Image Img(Transform parent, Sprite s, Color c)
        {
            var go = new GameObject("Image", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var img = go.AddComponent<Image>();
            img.sprite = s;
            img.color = c;
            // Off by default; only the box fill catches pointer hits.
            img.raycastTarget = false;
            return img;
        }

        static TextMeshProUGUI Text(Transform parent, string s, TMP_FontAsset font, float size, Color c)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            t.font = font;
            t.fontSize = size;
            t.color = c;
            t.text = s;
            t.raycastTarget = false;
            // Single line, no clipping, so the preferred width measured for the pill is the full
            // caption.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Overflow;
            return t;
        }

        // x, y measured from the card's top-left inward
        static void Place(RectTransform r, float x, float y, float w, float h)
        {
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(0f, 1f);
            // UI y grows upward, so a downward offset is negated.
            r.anchoredPosition = new Vector2(x, -y);
            r.sizeDelta = new Vector2(w, h);
        }

        static void Teleport()
        {
            // The card closes even when the teleport is then refused.
            Close();
            Player p = Player.m_localPlayer;
            // Admin rights are checked again at click time, since they can change while the card
            // is open.
            if (p == null || !Plugin.CanAdmin) return;
            float ground = WorldGenerator.instance != null
                ? WorldGenerator.instance.GetHeight(_target.x, _target.z) // the generated terrain height at the point
                : _target.y; // no world generator: the clicked point's own height
            var dest = new Vector3(_target.x,
                Mathf.Max(ground, ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f) + 2f, _target.z);
            Log.Info($"teleport to x={dest.x:0} z={dest.z:0}");
            Minimap.instance?.SetMapMode(Minimap.MapMode.Small);
            // The final height is settled later by Instant once the area has loaded.
            Instant.Go(p, dest);
        }

        internal static void Tick()
        {
            if (!IsOpen) return;
            // Closes when the map is gone or closed, or when Escape is pressed.
            if (_map == null || Minimap.instance == null || !Minimap.IsOpen() || Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
                return;
            }
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // a press outside the card dismisses; presses on the card itself
                // belong to its buttons (left-click teleports, right-click is inert)
                Canvas canvas = _root.GetComponentInParent<Canvas>();
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                    ? canvas.worldCamera : null;
                if (!RectTransformUtility.RectangleContainsScreenPoint(_root, ZInput.pointerPosition, cam))
                    Close();
            }
        }
    }
}
