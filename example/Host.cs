// Plays the host's part: BepInEx inside the game loads the plugin, the game sets itself up and runs its frames.
using System;
using System.Linq;
using Elrivia.MapTeleport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    // as BepInEx does: each plugin made on a GameObject of its own, Elrivia.UI first
    public static Plugin Load(bool elrivia)
    {
        // Made before MapTeleport, so its entry is already in the Chainloader's list when
        // MapTeleport wakes.
        if (elrivia) new GameObject("Elrivia.UI").AddComponent<Elrivia.UI.Plugin>();
        return new GameObject("MapTeleport").AddComponent<Plugin>();
    }

    // the game: the local player hosts the world, the large map is open
    public static Player Start()
    {
        var game = new GameObject("_GameMain");
        // As server the player counts as admin; without admin rights a right-click opens no card.
        game.AddComponent<ZNet>().m_isServer = true;
        var portal = new GameObject("portal_wood");
        // The card's last image shows this icon.
        portal.AddComponent<Piece>().m_icon = new Sprite { name = "portal icon" };
        game.AddComponent<ZNetScene>().m_prefabs.Add(portal);
        game.AddComponent<ZoneSystem>();
        WorldGenerator.instance = new WorldGenerator();
        game.AddComponent<Minimap>();
        var player = new GameObject("Player").AddComponent<Player>();
        player.gameObject.AddComponent<Rigidbody>();
        return player;
    }

    // the game's right-click on the map at screen point (x, y)
    public static void RightClick(float x, float y)
    {
        // Screen pixels: with the 1920 x 1080 map at 4 m a pixel, (1010, 540) is world x 200, z 0.
        ZInput.pointerPosition = new Vector3(x, y, 0f);
        Minimap.instance.RemovePinUnderPointer();
    }

    /// <summary>
    /// Null while the map is closed or the card is hidden, since inactive objects are left out.
    /// </summary>
    public static RectTransform Card() =>
        Minimap.instance.m_largeRoot.transform.GetComponentsInChildren<Canvas>().FirstOrDefault()?.transform as RectTransform;

    // "Teleport here", as the engine's event system clicks it
    public static void Press(RectTransform card) => card.GetComponentsInChildren<Button>()[0].onClick.Invoke();

    static void Main(string[] args)
    {
        Load(args.Contains("elrivia"));
        Player player = Start();
        // args[0] and args[1] are the point, so "elrivia" has to come after them.
        RightClick(float.Parse(args[0]), float.Parse(args[1]));
        RectTransform card = Card();
        if (card == null)
        {
            Console.WriteLine("no card opened");
            return;
        }
        Console.WriteLine($"card at {card.ScreenRect()}: "
            + string.Join(" | ", card.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));
        Press(card);
        // frames until the area is ready (the hold sets the player down in that frame), at most 31 s
        do
        {
            Engine.Frame();
            Console.WriteLine($"{Time.time:0.0} s: player at {player.transform.position}");
        }
        while (!ZNetScene.instance.IsAreaReady(player.transform.position) && Time.time < 31f);
    }
}
