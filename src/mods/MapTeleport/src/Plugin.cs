using System.Linq;
using BepInEx;
using HarmonyLib;
using Splatform;
using UnityEngine;

namespace Elrivia.MapTeleport
{
    // Hooks the map's remove-pin click. When there is no pin under the cursor
    // and the local player may use admin powers, an Elrivia-flavoured teleport
    // card opens at the clicked point (Menu.cs).
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.RemovePinUnderPointer))]
    internal static class RightClick
    {
        /// <summary>
        /// Runs before the original, and the original always runs; with no pin under the cursor it
        /// has nothing to remove.
        /// </summary>
        static void Prefix(Minimap __instance)
        {
            var t = Traverse.Create(__instance);
            // A pin under the cursor means the click is a removal: no card.
            if (t.Method("GetClosestPinToCursor").GetValue<Minimap.PinData>() != null) return;
            if (!Plugin.CanAdmin || Player.m_localPlayer == null) return;
            // Private members are reached by name and parameter types, so a rename on the game
            // side breaks this lookup.
            var at = t.Method("ScreenToWorldPoint", new[] { typeof(Vector3) })
                      .GetValue<Vector3>(ZInput.pointerPosition);
            Menu.Open(__instance, at);
        }
    }

    [BepInPlugin(Guid, "MapTeleport", "1.2.0")]
    // An Elrivia suite plugin: optional companion. Elrivia.UI is looked up at
    // runtime (ElriviaLook); without it the card is vanilla.
    [BepInDependency("elrivia.ui", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "elrivia.mapteleport";
        Harmony _harmony;

        void Awake()
        {
            Log.Bind(Logger);
            _harmony = new Harmony(Guid);
            // Applies every [HarmonyPatch] class in this assembly.
            _harmony.PatchAll(typeof(Plugin).Assembly); // RightClick
        }
        void Update() { Menu.Tick(); Instant.Tick(); }
        /// <summary>
        /// Unpatches only the patches made under this plugin's Guid.
        /// </summary>
        void OnDestroy() { Menu.Destroy(); _harmony?.UnpatchSelf(); }

        // Admin list or host.
        internal static bool CanAdmin
        {
            get
            {
                if (ZNet.instance == null) return false;
                if (ZNet.instance.LocalPlayerIsAdminOrHost()) return true;
                // The admin list may hold the full platform id or just the raw
                // user id; compare both.
                PlatformUserID user = UserInfo.GetLocalUser().UserId;
                var list = ZNet.instance.GetAdminList();
                return list != null && (list.Contains(user.ToString()) || list.Contains(user.m_userID.ToString()));
            }
        }
    }

    // Holds the local player at the target until the area around it has
    // loaded (at most 30 s), then sets them onto the solid ground there.
    internal static class Instant
    {
        static Player _player;
        static Vector3 _at;
        static float _until;
        /// <summary>
        /// Reads and writes the private field directly on any Character.
        /// </summary>
        static readonly AccessTools.FieldRef<Character, float> MaxAir
            = AccessTools.FieldRefAccess<Character, float>("m_maxAirAltitude");

        internal static void Go(Player p, Vector3 dest)
        {
            if (p.IsTeleporting()) return; // already teleporting: leave it alone
            _player = p;
            _at = dest;
            _until = Time.time + 30f;
            Hold();
        }

        static void Hold()
        {
            // Sets both the transform and the body, and zeroes the velocity, so physics neither
            // drags the player back nor builds up a fall.
            _player.transform.position = _at;
            Rigidbody r = _player.GetComponent<Rigidbody>();
            if (r != null) { r.position = _at; r.velocity = Vector3.zero; }
            MaxAir(_player) = _at.y; // keeps fall damage off
        }

        internal static void Tick()
        {
            if (_player == null) return;
            // A changed local player or a death ends the hold.
            if (_player != Player.m_localPlayer || _player.IsDead()) { _player = null; return; }
            if (ZNetScene.instance == null || !ZNetScene.instance.IsAreaReady(_at))
            {
                // The player is pinned every frame until the area is ready or 30 s have passed.
                if (Time.time < _until) { Hold(); return; }
                Log.Warn("teleport: the area didn't load in 30 s; left you at the spot");
                _player = null;
                return;
            }
            // Area ready → the ground under the target is real: lift direct onto it.
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetSolidHeight(_at, out float ground, 1000))
                _at.y = Mathf.Max(ground, ZoneSystem.instance.m_waterLevel) + 0.5f;
            Hold();
            // One placement only; the hold ends here.
            _player = null;
        }
    }
}
