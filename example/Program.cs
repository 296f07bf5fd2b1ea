// The host's part, played on the stand-ins in stubs/: like the mod loader it finds the class
// marked BepInPlugin in the built plug-in and adds it to a GameObject; like the game it builds a
// two-player run, plays a short level through the methods that the plug-in hooks, and steps frames.
// Arguments are Setting=value pairs, as an edited config file would hold them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Runs the built plug-in the way the mod loader and the game would, with no engine behind it:
/// settings from the arguments first, then the plug-in, then a two-player level played through the
/// hooked methods, a Space hold and a second player's ready, and finally a check that the results
/// screen closes.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Length of one host frame in seconds; Step moves time in these, so Step(1f) runs 20 frames
    /// and Step(12f) runs 240.
    /// </summary>
    private const float Frame = 0.05f;
    /// <summary>
    /// The object carrying the plug-in; Step sends Update and OnGUI to this object only, so the
    /// game objects built below run only when called directly.
    /// </summary>
    private static GameObject _loader;

    private static int Main(string[] args)
    {
        foreach (string arg in args)
        {
            int eq = arg.IndexOf('=');
            // IndexOf gives -1 for an argument with no '=' and 0 for one that starts with it; both
            // end the program with exit code 2 before anything is loaded.
            if (eq <= 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- [Setting=value ...]");
                return 2;
            }
            // Stored before the plug-in is added, because AddComponent runs its Awake at once and
            // Awake binds every setting then.
            ConfigFile.Edited[arg.Substring(0, eq)] = arg.Substring(eq + 1);
        }

        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ShiftReport.dll"));
        var pluginType = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        _loader = new GameObject();
        _loader.AddComponent(pluginType);

        // A run with two players; this client is the master.
        GameManager.multiplayer = true;
        // These flags and instances are set after the plug-in's Awake but before any hooked method
        // runs.
        PhotonNetwork.IsMasterClient = true;
        RunManager.instance = new GameObject().AddComponent<RunManager>();
        RoundDirector.instance = new GameObject().AddComponent<RoundDirector>();
        GameDirector.instance = new GameObject().AddComponent<GameDirector>();
        PhotonNetwork.LocalPlayer.NickName = "Ada";
        // View IDs 1001 and 2001 are the numbers later passed to Grab to say which player holds an
        // item.
        var ada = AddPlayer(PhotonNetwork.LocalPlayer, 1001);
        var ben = AddPlayer(new Player { ActorNumber = 2, NickName = "Ben" }, 2001);

        new GameObject().AddComponent<LevelGenerator>().GenerateDone();
        Step(1f);

        Console.WriteLine("> Ada carries a valuable for 12 s");
        Item<ValuableObject>().GetComponent<PhysGrabObject>().Grab(1001);
        Step(12f);
        // Clearing grabbed is how the carry ends; the 12 s of steps in between are the carry time.
        ada.physGrabber.grabbed = false;

        Console.WriteLine("> Ben fires a battery gun he holds: 30 charge");
        var gun = Item<ItemGun>();
        gun.GetComponent<PhysGrabObject>().Grab(2001);
        Drain(gun.gameObject.AddComponent<ItemBattery>(), 30f);
        ben.physGrabber.grabbed = false;

        Console.WriteLine("> Ada's drone spends 20 charge");
        var drone = Item<ItemDrone>();
        drone.droneOwner = ada;
        Drain(drone.gameObject.AddComponent<ItemBattery>(), 20f);

        Console.WriteLine("> Ben hits a heavy enemy, and it dies");
        var enemy = new GameObject().AddComponent<Enemy>();
        enemy.Type = EnemyType.Heavy;
        var health = enemy.gameObject.AddComponent<EnemyHealth>();
        var hurt = new GameObject().AddComponent<HurtCollider>();
        hurt.hurtPlayer = ben;
        hurt.EnemyHurt(enemy);
        Step(1f);
        health.Death();

        Console.WriteLine("> Extraction completes and the level changes");
        RoundDirector.instance.allExtractionPointsCompleted = true;
        RunManager.instance.ChangeLevel(true);
        // ChangeLevel has just raised the result event, so it is the last one raised; its data is
        // the encoded result as bytes.
        var sent = PhotonNetwork.Raised.Last();
        Console.WriteLine($"> Result sent to the room: event {sent.Code}, {((byte[])sent.CustomData).Length} bytes");
        Step(3f);
        Console.WriteLine("> The results screen:");
        Print(GUI.Drawn.Select(l => l.text));

        Console.WriteLine("> Holding Space");
        Input.SetKey(KeyCode.Space, true);
        // Up to 400 frames (20 s) with Space held; the loop stops once a second event follows the
        // result, which here is the local ready event.
        for (int i = 0; i < 400 && PhotonNetwork.Raised.Count < 2; i++)
            Step(Frame);
        Input.SetKey(KeyCode.Space, false);
        Step(Frame);
        Print(Footer());

        Console.WriteLine("> Ben is ready too");
        var ready = PhotonNetwork.Raised.Last();
        // Ada's ready event is delivered back with sender 2, which marks actor 2, Ben, as ready
        // through ReportNetwork.OnEvent.
        PhotonNetwork.Deliver(new EventData { Code = ready.Code, CustomData = ready.CustomData, Sender = 2 });
        Step(Frame);
        Print(Footer());
        // Up to 100 frames (5 s) for the report to close.
        for (int i = 0; i < 100 && GUI.Drawn.Count > 0; i++)
            Step(Frame);
        Console.WriteLine(GUI.Drawn.Count == 0 ? "> The results screen closed" : "> The results screen is still open");
        return GUI.Drawn.Count == 0 ? 0 : 1;
    }

    /// <summary>
    /// GameDirector.instance must exist first, since the avatar joins its PlayerList; avatar and
    /// grabber point at each other.
    /// </summary>
    private static PlayerAvatar AddPlayer(Player owner, int viewId)
    {
        var go = new GameObject();
        var view = go.AddComponent<PhotonView>();
        view.Owner = owner;
        view.ViewID = viewId;
        var avatar = go.AddComponent<PlayerAvatar>();
        avatar.photonView = view;
        avatar.physGrabber = go.AddComponent<PhysGrabber>();
        avatar.physGrabber.playerAvatar = avatar;
        GameDirector.instance.PlayerList.Add(avatar);
        return avatar;
    }

    private static T Item<T>() where T : Component
    {
        var go = new GameObject();
        go.AddComponent<PhysGrabObject>();
        return go.AddComponent<T>();
    }

    /// <summary>The battery starts, then loses the charge evenly over 3 s.</summary>
    private static void Drain(ItemBattery battery, float charge)
    {
        // AddComponent runs only Awake, so Start is sent by hand before the charge falls.
        battery.gameObject.SendMessage("Start");
        for (int i = 0; i < 60; i++)
        {
            // 60 equal steps of 0.05 s take 3 s; a charge of 30 falls by 0.5 each frame.
            battery.batteryLife -= charge / 60f;
            Step(Frame);
        }
        Step(1f);
    }

    private static void Step(float seconds)
    {
        // The 0.001 margin absorbs float drift in the running sum, so Step(1f) gives exactly 20
        // frames, Step(Frame) one and Step(0) none.
        for (float t = 0f; t < seconds - 0.001f; t += Frame)
        {
            Time.Advance(Frame);
            // Cleared before each frame, so Drawn holds only the labels of the latest OnGUI.
            GUI.Drawn.Clear();
            _loader.SendMessage("Update");
            _loader.SendMessage("OnGUI");
        }
    }

    /// <summary>
    /// Labels drawn at y 1000 or lower on the 1080-high screen, the footer strip.
    /// </summary>
    private static string[] Footer() => GUI.Drawn.Where(l => l.rect.y >= 1000f).Select(l => l.text).ToArray();

    private static void Print(System.Collections.Generic.IEnumerable<string> texts)
    {
        // Only a text equal to the one right before it is skipped; repeats further apart still
        // print.
        string previous = null;
        foreach (string text in texts)
        {
            // The title is drawn twice, shadow first.
            if (text != previous)
                Console.WriteLine("    " + text);
            previous = text;
        }
    }
}
