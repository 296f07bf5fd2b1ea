/*
 * Hosts one Plugin the way the loader and game would. The constructor resets the shared statics
 * and singletons, then adds the plug-in last so it reads the edited settings. Tests add players,
 * start a level and advance time with Step, which sends Update and then OnGUI to the plug-in's
 * object every 0.05 s frame. Extract ends the level through ChangeLevel, and Dispose clears
 * objects, settings, raised events and input. All of this state is static, so test parallelization
 * is off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Photon.Pun;
using Photon.Realtime;
using ShiftReport;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShiftReport.Tests
{
    /// <summary>
    /// The host around one plug-in, as the loader and the game join it: a run, its players and
    /// frames. Disposing it destroys every object, as a new scene would.
    /// </summary>
    internal sealed class World : IDisposable
    {
        /// <summary>
        /// Each frame is 0.05 s, so one second is 20 frames.
        /// </summary>
        public const float Frame = 0.05f;

        public World(bool multiplayer = false, params string[] settings)
        {
            // Each "Key=Value" setting is split at '='. A setting without '=' throws, and anything
            // after a second '=' is dropped.
            foreach (string setting in settings)
                ConfigFile.Edited[setting.Split('=')[0]] = setting.Split('=')[1];
            GameManager.multiplayer = multiplayer;
            PhotonNetwork.IsMasterClient = true;
            PhotonNetwork.LocalPlayer = new Player { ActorNumber = 1 };
            RunManager.instance = new GameObject().AddComponent<RunManager>();
            RoundDirector.instance = new GameObject().AddComponent<RoundDirector>();
            GameDirector.instance = new GameObject().AddComponent<GameDirector>();
            Loader = new GameObject();
            Plugin = Loader.AddComponent<Plugin>();
        }

        public GameObject Loader { get; }
        public Plugin Plugin { get; }
        /// <summary>
        /// Null until a level has ended.
        /// </summary>
        public LevelResult Result => Plugin.Tracker.Result;

        /// <summary>
        /// Only the labels of the latest frame, because Step clears GUI.Drawn before each OnGUI.
        /// </summary>
        public IEnumerable<string> Screen => GUI.Drawn.Select(l => l.text);

        /// <summary>Actor 1 is this client; each player's view id is actor * 1000 + 1.</summary>
        public PlayerAvatar AddPlayer(int actor, string name)
        {
            var go = new GameObject();
            var view = go.AddComponent<PhotonView>();
            // Actor 1 reuses LocalPlayer, so its avatar is owned by this client.
            view.Owner = actor == 1 ? PhotonNetwork.LocalPlayer : new Player { ActorNumber = actor };
            view.ViewID = actor * 1000 + 1;
            var avatar = go.AddComponent<PlayerAvatar>();
            avatar.photonView = view;
            avatar.playerName = name;
            avatar.physGrabber = go.AddComponent<PhysGrabber>();
            avatar.physGrabber.playerAvatar = avatar;
            GameDirector.instance.PlayerList.Add(avatar);
            return avatar;
        }

        /// <summary>
        /// GenerateDone on a new LevelGenerator is the level start the tracker reacts to; the shop
        /// check uses RunManager.
        /// </summary>
        public void StartLevel() => new GameObject().AddComponent<LevelGenerator>().GenerateDone();

        public static T Item<T>() where T : Component
        {
            var go = new GameObject();
            // Every item gets a PhysGrabObject, so tests can grab it.
            go.AddComponent<PhysGrabObject>();
            return go.AddComponent<T>();
        }

        public static ItemBattery Battery(Component item)
        {
            var battery = item.gameObject.AddComponent<ItemBattery>();
            // Start is sent to the whole object, so the battery and the item set themselves up
            // together.
            item.gameObject.SendMessage("Start");
            return battery;
        }

        /// <summary>Takes the charge off evenly over 2 s, then lets a second pass.</summary>
        public void Drain(ItemBattery battery, float charge)
        {
            // 40 frames of 0.05 s make 2 s, each taking charge/40; for example 20 comes off as 0.5
            // per frame. The extra second that follows is 20 more frames with no drain.
            for (int i = 0; i < 40; i++)
            {
                battery.batteryLife -= charge / 40f;
                Step(Frame);
            }
            Step(1f);
        }

        public void Step(float seconds)
        {
            // The 0.001 margin absorbs float error in t, so Step(1f) runs exactly 20 frames and
            // Step(0.1f) runs 2.
            for (float t = 0f; t < seconds - 0.001f; t += Frame)
            {
                Time.Advance(Frame);
                GUI.Drawn.Clear();
                Loader.SendMessage("Update");
                Loader.SendMessage("OnGUI");
            }
        }

        public LevelResult Extract()
        {
            // Extraction is marked complete before ChangeLevel(true), so the level ends as an
            // extraction.
            RoundDirector.instance.allExtractionPointsCompleted = true;
            RunManager.instance.ChangeLevel(true);
            return Result;
        }

        /// <summary>What the action writes to the console, where the loader's logger writes.</summary>
        public static string Output(Action action)
        {
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The console is restored in finally even when the action throws, so later tests don't
            // write into this writer.
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Single throws when no player, or more than one, has the name.
        /// </summary>
        public static PlayerStats Stats(LevelResult result, string name) => result.Players.Single(p => p.Name == name);

        public void Dispose()
        {
            // Objects, settings and raised events are all cleared, so nothing leaks into the next
            // test; Raised must be empty for Raised.Single() to find one event.
            UnityEngine.Object.DestroyAll();
            ConfigFile.Edited.Clear();
            PhotonNetwork.Raised.Clear();
            Input.SetKey(KeyCode.Space, false);
        }
    }
}
