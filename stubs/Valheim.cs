// Stand-in for the game, Valheim (its classes, and Splatform's user id): what the plugin calls, each set up in its Awake.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Splatform;
using TMPro;
using UnityEngine;

namespace Splatform
{
    public record struct PlatformUserID(string m_platform, ulong m_userID)
    {
        public override string ToString() => $"{m_platform}_{m_userID}";
    }
}

public class UserInfo
{
    public PlatformUserID UserId;
    /// <summary>
    /// A fixed id; the game returns the signed-in user's own.
    /// </summary>
    public static UserInfo GetLocalUser() => new() { UserId = new("Steam", 76561190000000001) };
}

public static class ZInput
{
    public static Vector3 pointerPosition;
}

public class Minimap : MonoBehaviour
{
    public enum MapMode { Small, Large }
    public class PinData { public Vector3 m_pos; }

    public static Minimap instance;
    public GameObject m_largeRoot;
    public TextMeshProUGUI m_biomeNameLarge;
    public List<PinData> m_pins = new();
    public float m_largeZoom = 4f; // metres a screen pixel

    // the large map covers a 1920 x 1080 screen and is open
    void Awake()
    {
        instance = this;
        m_largeRoot = new GameObject("large", typeof(RectTransform));
        var root = (RectTransform)m_largeRoot.transform;
        root.sizeDelta = new Vector2(1920f, 1080f);
        root.anchoredPosition = new Vector2(960f, 540f);
        m_biomeNameLarge = new GameObject("biome").AddComponent<TextMeshProUGUI>();
        m_biomeNameLarge.font = new TMP_FontAsset { name = "Valheim" };
    }

    public static bool IsOpen() => instance != null && instance.m_largeRoot.activeSelf;
    public void SetMapMode(MapMode mode) => m_largeRoot.SetActive(mode == MapMode.Large);

    // not inlined, so that a Harmony patch on it holds for every caller
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemovePinUnderPointer()
    {
        PinData pin = GetClosestPinToCursor();
        if (pin != null) m_pins.Remove(pin);
    }

    // the nearest pin within 10 px of the pointer
    PinData GetClosestPinToCursor()
    {
        Vector3 at = ScreenToWorldPoint(ZInput.pointerPosition);
        float Distance(PinData p) => MathF.Sqrt((p.m_pos.x - at.x) * (p.m_pos.x - at.x) + (p.m_pos.z - at.z) * (p.m_pos.z - at.z));
        return m_pins.Where(p => Distance(p) <= 10f * m_largeZoom).OrderBy(Distance).FirstOrDefault();
    }

    // the view is centred on the world's origin
    Vector3 ScreenToWorldPoint(Vector3 screen)
    {
        Rect r = ((RectTransform)m_largeRoot.transform).rect;
        return new Vector3((screen.x - r.width / 2f) * m_largeZoom, 0f, (screen.y - r.height / 2f) * m_largeZoom);
    }
}

public class Character : MonoBehaviour
{
    protected float m_maxAirAltitude;
    public float m_health = 100f;
    public bool IsDead() => m_health <= 0f;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public bool m_teleporting;
    void Awake() => m_localPlayer = this;
    public bool IsTeleporting() => m_teleporting;
}

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
}

// Admin rights come from the server; this stand-in knows the host only.
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_isServer;
    public List<string> m_adminList = new();
    void Awake() => instance = this;
    public bool LocalPlayerIsAdminOrHost() => m_isServer;
    public List<string> GetAdminList() => m_adminList;
}

// Zones load around the local player: an area is ready 2 s after the player came into its 64 m zone.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    (int, int) m_zone;
    float m_since;

    void Awake() => instance = this;
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
    static (int, int) Zone(Vector3 p) => ((int)MathF.Floor(p.x / 64f), (int)MathF.Floor(p.z / 64f));

    void Update()
    {
        if (Player.m_localPlayer == null || Zone(Player.m_localPlayer.transform.position) == m_zone) return;
        m_zone = Zone(Player.m_localPlayer.transform.position);
        m_since = Time.time;
    }

    public bool IsAreaReady(Vector3 point) => Zone(point) == m_zone && Time.time - m_since >= 2f;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    void Awake() => instance = this;

    // the terrain is the only solid ground here
    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin)
    {
        height = WorldGenerator.instance?.GetHeight(p.x, p.z) ?? 0f;
        return WorldGenerator.instance != null;
    }
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    // rolling hills around the water level (30): land above it, sea floor below
    public float GetHeight(float x, float z) => 30f + 40f * MathF.Sin(x / 200f) * MathF.Cos(z / 200f);
}
