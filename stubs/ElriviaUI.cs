// Stand-in for the optional Elrivia.UI companion plugin: its GUID and its Look (palette, fonts, sprites).
using System.Collections.Generic;
using BepInEx;
using TMPro;
using UnityEngine;

namespace Elrivia.UI
{
    [BepInPlugin("elrivia.ui", "Elrivia.UI", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class Look
    {
        public static readonly Dictionary<string, Color> Palette = new()
        {
            ["glass"] = new Color(0.05f, 0.07f, 0.10f, 0.90f),
            ["glassLine"] = new Color(0.55f, 0.75f, 1f, 0.25f),
            ["raised2"] = new Color(0.16f, 0.22f, 0.30f),
            ["dim"] = new Color(0.62f, 0.70f, 0.80f),
        };

        // alpha 0: a token it doesn't know
        public static Color Color(string token) => Palette.GetValueOrDefault(token);

        public static TMP_FontAsset Font(string kind) => new() { name = "Elrivia " + kind };

        public static Sprite Rounded(int radius) => new() { name = $"rounded {radius}" };
        public static Sprite Ring(int radius) => new() { name = $"ring {radius}" };
    }
}
