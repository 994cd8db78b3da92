/*
 * Tests the plugin against the stubbed game through Host. Each constructor sends the console into
 * _log, loads the plugin without Elrivia.UI and starts the game; Dispose destroys the plugin and
 * empties the Chainloader list. Tests act through Host's right-click and press, advance time with
 * Engine.Frame at 0.1 s a frame, and check positions, card geometry and the captured log. Game
 * singletons, Time.time and the Look palette outlive a test, so tests that change the palette put
 * it back.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using Elrivia.MapTeleport;
using Look = Elrivia.UI.Look;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the game's state is static

// Each test: the plugin and the game as example/Host.cs starts them, the large map open.
public class MapTeleportTests : IDisposable
{
    readonly StringWriter _log = new();
    readonly Plugin _plugin;
    readonly Player _player;

    public MapTeleportTests()
    {
        Console.SetOut(_log);
        _plugin = Host.Load(false);
        _player = Host.Start();
    }

    public void Dispose()
    {
        // Destroying the plugin's object runs its OnDestroy. Clearing PluginInfos drops every
        // plugin this test listed, including an Elrivia.UI one.
        UnityEngine.Object.Destroy(_plugin.gameObject);
        Chainloader.PluginInfos.Clear();
    }

    /// <summary>
    /// The default point (1010, 540) is 50 px right of the map's centre (960, 540); at 4 m a pixel,
    /// that is world x 200, z 0.
    /// </summary>
    static RectTransform OpenCard(float x = 1010f, float y = 540f)
    {
        Minimap.instance.SetMapMode(Minimap.MapMode.Large);
        Host.RightClick(x, y);
        return Host.Card();
    }

    static void Teleport(float x = 1010f, float y = 540f) => Host.Press(OpenCard(x, y));
    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

    [Fact]
    public void Unloading_destroys_the_card_and_removes_the_patch()
    {
        Assert.NotNull(OpenCard());
        UnityEngine.Object.Destroy(_plugin.gameObject);
        // After unloading, the open card is gone and a new right-click opens none.
        Assert.Null(Host.Card());
        Assert.Null(OpenCard());
    }

    [Fact]
    public void A_right_click_opens_the_card_right_of_and_below_the_pointer_kept_inside_the_map()
    {
        RectTransform card = OpenCard();
        // The left edge, 1018, is 8 px right of the pointer, and the top, 484 + 48 = 532, is 8 px
        // below it, since y grows upwards.
        Assert.Equal(new Rect(1018f, 484f, 260f, 48f), card.ScreenRect());
        TextMeshProUGUI[] texts = card.GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal(new[] { "x 200 · z 0", "Teleport here" }, texts.Select(t => t.text));
        Assert.Equal(32f + texts[1].GetPreferredValues().x + 12f, ((RectTransform)texts[1].transform.parent).sizeDelta.x);
        Assert.Equal("portal icon", card.GetComponentsInChildren<Image>().Last().sprite.name);

        // At (1910, 10) the same placement would cross the right and bottom edges, so the card is
        // held 4 px inside them: 1656 + 260 = 1916, and y = 4.
        Assert.Equal(new Rect(1656f, 4f, 260f, 48f), OpenCard(1910f, 10f).ScreenRect());
    }

    [Fact]
    public void A_pin_under_the_pointer_or_a_player_without_admin_powers_gets_no_card()
    {
        // This pin sits exactly under the default point, within the game's 10 px × 4 m = 40 m
        // reach, so the game removes it and no card opens.
        Minimap.instance.m_pins.Add(new Minimap.PinData { m_pos = new Vector3(200f, 0f, 0f) });
        Assert.Null(OpenCard());
        Assert.Empty(Minimap.instance.m_pins);

        ZNet.instance.m_isServer = false;
        Assert.Null(OpenCard());
    }

    [Fact]
    public void The_admin_rule()
    {
        Assert.True(Plugin.CanAdmin); // the host
        ZNet.instance.m_isServer = false;
        Assert.False(Plugin.CanAdmin);
        // The entry is the local user's id as PlatformUserID.ToString joins platform and number;
        // the next step shows the number alone matches too.
        ZNet.instance.m_adminList.Add("Steam_76561190000000001");
        Assert.True(Plugin.CanAdmin);
        ZNet.instance.m_adminList[0] = "76561190000000001";
        Assert.True(Plugin.CanAdmin);
        ZNet.instance = null;
        Assert.False(Plugin.CanAdmin);
    }

    [Fact]
    public void Teleport_here_closes_the_map_and_aims_2_above_the_generated_ground()
    {
        Teleport();
        Assert.False(Minimap.IsOpen());
        Assert.False(Menu.IsOpen);
        Assert.Equal(new Vector3(200f, WorldGenerator.instance.GetHeight(200f, 0f) + 2f, 0f), _player.transform.position);
        Assert.Contains("teleport to x=200 z=0", _log.ToString());
    }

    [Fact]
    public void The_destination_keeps_above_the_water_and_needs_admin_rights_at_the_press()
    {
        // 900 px is world x = (900 − 960) × 4 = −240, where the ground, 30 + 40·sin(−1.2) ≈ −7.3,
        // lies below the water at 30, so the target is 30 + 2.
        Teleport(900f, 540f); // sea floor at x -240
        Assert.Equal(32f, _player.transform.position.y);

        WorldGenerator.instance = null;
        ZoneSystem.instance.m_waterLevel = -10f;
        Teleport();
        Assert.Equal(2f, _player.transform.position.y); // the clicked point's own height, 0

        RectTransform card = OpenCard(1100f, 540f);
        // Rights are withdrawn after the card opened, so the press does nothing and the player
        // stays at the previous target instead of going to x 560.
        ZNet.instance.m_isServer = false;
        Host.Press(card);
        Assert.Equal(new Vector3(200f, 2f, 0f), _player.transform.position);
    }

    [Fact]
    public void The_hold_keeps_the_player_at_the_target_until_the_area_is_ready_then_on_the_ground()
    {
        Teleport();
        float ground = WorldGenerator.instance.GetHeight(200f, 0f);
        var body = _player.GetComponent<Rigidbody>();
        _player.transform.position = Vector3.zero;
        body.velocity = new Vector3(0f, -20f, 0f);
        // One frame after the player is moved away and given a fall, the hold restores the target,
        // stops the body and sets m_maxAirAltitude to the target height.
        Engine.Frame();
        Assert.Equal(new Vector3(200f, ground + 2f, 0f), _player.transform.position);
        Assert.Equal((_player.transform.position, Vector3.zero), (body.position, body.velocity));
        Assert.Equal(ground + 2f, Traverse.Create(_player).Field<float>("m_maxAirAltitude").Value);

        // The 26 frames in all make 2.6 s, past the 2 s ZNetScene waits after the player enters
        // the target's zone, so the player is set down 0.5 above the ground.
        Frames(25);
        Assert.Equal(new Vector3(200f, ground + 0.5f, 0f), _player.transform.position);
    }

    [Fact]
    public void The_hold_ends_after_30_s_on_death_or_another_local_player_and_leaves_a_teleport_alone()
    {
        Teleport();
        ZNetScene.instance = null; // the area never loads
        // 290 frames make 29 s, short of the 30 s limit; the 20 more pass it.
        Frames(290);
        Assert.DoesNotContain("didn't load", _log.ToString());
        Frames(20);
        Assert.Contains("teleport: the area didn't load in 30 s; left you at the spot", _log.ToString());

        var spot = new Vector3(1f, 2f, 3f);
        // The cases are the hold that just timed out, the player's death, and no local player.
        // After each, the player is revived and sent again, so the next case starts from a live
        // hold.
        foreach (Action end in new Action[] { () => { }, () => _player.m_health = 0f, () => Player.m_localPlayer = null })
        {
            end();
            _player.transform.position = spot;
            Engine.Frame();
            Assert.Equal(spot, _player.transform.position); // left there, no longer held
            (Player.m_localPlayer, _player.m_health) = (_player, 100f);
            Teleport();
        }

        _player.m_teleporting = true;
        _player.transform.position = spot;
        Teleport();
        Assert.Equal(spot, _player.transform.position);
    }

    [Fact]
    public void Esc_the_small_map_or_a_press_outside_dismisses_the_card_a_press_on_it_does_not()
    {
        RectTransform card = OpenCard();
        ZInput.pointerPosition = new Vector3(1100f, 500f, 0f);
        // The pointer (1100, 500) lies inside the card's rect of 1018–1278 by 484–532, so this
        // press keeps the card open.
        Engine.Frame(mouseButton: 1);
        Assert.True(card.gameObject.activeSelf);

        foreach (Action dismiss in new Action[]
        {
            () => Engine.Frame(KeyCode.Escape),
            () => { Minimap.instance.SetMapMode(Minimap.MapMode.Small); Engine.Frame(); },
            () => Engine.Frame(mouseButton: 0),
            () => Engine.Frame(mouseButton: 1),
        })
        {
            // OpenCard leaves the pointer at (1010, 540), 8 px left of the card, so both mouse
            // presses below land outside it.
            card = OpenCard();
            dismiss();
            Assert.False(card.gameObject.activeSelf);
        }
    }

    [Fact]
    public void The_card_takes_the_Elrivia_UI_look_when_loaded_else_the_vanilla_one()
    {
        var vanilla = new Color(0.75f, 0.75f, 0.78f);
        var texts = OpenCard().GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal(vanilla, texts[0].color);
        Assert.All(texts, t => Assert.Same(Minimap.instance.m_biomeNameLarge.font, t.font));

        // Loading Elrivia.UI after this plugin is enough for the next card to take its look.
        new GameObject("Elrivia.UI").AddComponent<Elrivia.UI.Plugin>();
        var images = OpenCard().GetComponentsInChildren<Image>();
        texts = Host.Card().GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal(new[] { "rounded 10", "ring 10", "rounded 8", "ring 8" }, images.Take(4).Select(i => i.sprite.name));
        Assert.Equal(new[] { "glass", "glassLine", "raised2", "glassLine" }.Select(k => Look.Palette[k]), images.Take(4).Select(i => i.color));
        Assert.Equal(new[] { "Elrivia mono", "Elrivia medium" }, texts.Select(t => t.font.name));
        Assert.Equal(Look.Palette["dim"], texts[0].color);

        Color dim = Look.Palette["dim"];
        Look.Palette.Remove("dim"); // unset: alpha 0
        // Without the token, the label falls back to the vanilla colour.
        Assert.Equal(vanilla, OpenCard().GetComponentsInChildren<TextMeshProUGUI>()[0].color);
        Look.Palette["dim"] = dim;
    }

    [Fact]
    public void The_log_is_quiet_until_bound_and_the_first_bind_wins()
    {
        var source = Traverse.Create(typeof(Log)).Field<ManualLogSource>("_s");
        ManualLogSource bound = source.Value;
        source.Value = null;
        Log.Info("before");
        Log.Bind(new ManualLogSource("first"));
        Log.Bind(new ManualLogSource("second"));
        Log.Warn("after");
        source.Value = bound;
        // Only the first source's warning appears: "before" was dropped while no source was bound,
        // and the second Bind was ignored.
        Assert.Equal("[Warning:first] after" + Environment.NewLine, _log.ToString());
    }
}
