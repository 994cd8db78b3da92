using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

namespace Elrivia.MapTeleport
{
    // The optional soft bridge to Elrivia.UI. Its Look type is found through
    // the Chainloader by reflection (no compile-time reference) and cached per
    // assembly; every call falls back to our own styling when it is missing
    // or fails.
    internal static class ElriviaLook
    {
        const string Guid = "elrivia.ui"; // the Elrivia.UI plugin's GUID (soft dependency, never required)

        static System.Type _look;
        static System.Reflection.Assembly _from;

        static System.Type Look()
        {
            // The plugin is absent or not yet instantiated: every call returns null and falls
            // back.
            if (!Chainloader.PluginInfos.TryGetValue(Guid, out PluginInfo pi) || pi.Instance == null) return null;
            System.Reflection.Assembly a = pi.Instance.GetType().Assembly; // that plugin's own assembly: same load, same type
            // The lookup is redone only when the assembly changes; a null result stays cached for
            // the same assembly.
            if (a != _from) { _from = a; _look = a.GetType("Elrivia.UI.Look"); }
            return _look;
        }

        static object Call(string method, object arg)
        {
            System.Type l = Look();
            if (l == null) return null;
            // The method is looked up by name alone; a missing method yields null, and an
            // ambiguous overload throws and is caught.
            try { return l.GetMethod(method)?.Invoke(null, new object[] { arg }); }
            catch { return null; } // the gui plugin failed: fall back quietly
        }

        internal static bool On => Look() != null;
        internal static Color Color(string token, Color fallback)
        {
            object c = Call("Color", token);
            return c is Color col && col.a > 0f ? col : fallback; // alpha-0 = the type's "not set" sentinel
        }
        internal static TMP_FontAsset Font(string kind, TMP_FontAsset fallback) =>
            Call("Font", kind) as TMP_FontAsset ?? fallback;
        /// <summary>
        /// Null when the Look type is absent; Box then draws no ring and plain fills.
        /// </summary>
        internal static Sprite Rounded(int radius) => Call("Rounded", radius) as Sprite;
        internal static Sprite Ring(int radius) => Call("Ring", radius) as Sprite;
        internal static Sprite Icon(string name) => Call("Icon", name) as Sprite;
    }
}
