/*
 * Holds the one result on show in _shown, which both feeds and gates the screen: OnResultReady
 * sets it, resets the ready check and restarts the reveal, and Update clears it once Ready.Update
 * reports true, which stops OnGUI drawing. The preview key sends TestData's sample result through
 * that same entry. OnDestroy removes only this plug-in's Harmony patches and unregisters the
 * network callback.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ShiftReport
{
    /// <summary>
    /// The start that the loader calls. Awake binds the settings, creates the parts and applies
    /// the hooks; Update and OnGUI drive the tracker and the results screen.
    /// </summary>
    [BepInPlugin(PluginGuid, "Shift Report", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private const string PluginGuid = "shiftreport";

        private ConfigEntry<float> _carryPointsPerSecond;
        private ConfigEntry<bool> _trackEnergy;
        private ConfigEntry<int> _killBasePoints;
        private ConfigEntry<float> _killPerHealth;
        private ConfigEntry<bool> _useRussian;
        private ConfigEntry<float> _readyHoldSeconds;
        private ConfigEntry<KeyCode> _previewKey;

        private Harmony _harmony;
        private ReportUI _report;
        private LevelResult _shown;

        /// <summary>
        /// Set as the first step of Awake; a later Awake would replace it.
        /// </summary>
        internal static Plugin Instance { get; private set; }

        internal ManualLogSource Log => Logger;
        internal StatsTracker Tracker { get; private set; }
        internal ReportNetwork Network { get; private set; }
        internal ReadyCheck Ready { get; private set; }

        /// <summary>
        /// Each getter reads Value on every call, so a changed setting takes effect without
        /// reloading.
        /// </summary>
        internal float CarryPointsPerSecond => _carryPointsPerSecond.Value;
        internal bool TrackEnergy => _trackEnergy.Value;
        internal int KillBasePoints => _killBasePoints.Value;
        internal float KillPerHealth => _killPerHealth.Value;
        internal bool UseRussian => _useRussian.Value;
        internal float ReadyHoldSeconds => _readyHoldSeconds.Value;

        private void Awake()
        {
            Instance = this;
            _carryPointsPerSecond = Config.Bind("Scoring", "CarryPointsPerSecond", 1f, "Points per second of carrying a valuable, a valuable box or a loaded cart.");
            _killBasePoints = Config.Bind("Scoring", "KillBasePoints", 10, "Points for every kill before its health share.");
            _killPerHealth = Config.Bind("Scoring", "KillPerHealth", 0.5f, "Kill points for each point of the enemy's health.");
            _trackEnergy = Config.Bind("Tracking", "TrackEnergy", true, "Track the battery energy that each player spends.");
            _useRussian = Config.Bind("Display", "UseRussian", false, "Show the results screen in Russian.");
            _readyHoldSeconds = Config.Bind("Display", "ReadyHoldSeconds", 1.5f, "Seconds to hold Space to get ready.");
            _previewKey = Config.Bind("Display", "PreviewKey", KeyCode.F8, "Shows the results screen with sample data.");

            // The parts are built before Hooks.Apply, so they already exist when a patched game
            // method first runs.
            Tracker = new StatsTracker(this);
            _report = new ReportUI(this);
            Network = new ReportNetwork(this);
            Ready = new ReadyCheck(this);

            _harmony = new Harmony(PluginGuid);
            Hooks.Apply(_harmony);
            Log.LogInfo("Shift Report: loaded");
        }

        private void Update()
        {
            Tracker.Update();
            // GetKeyDown is true only in the first frame of a press, so holding the key shows the
            // sample once; each new press replaces whatever result is shown.
            if (Input.GetKeyDown(_previewKey.Value))
                OnResultReady(TestData.Build());
            // The report stays up a moment after everyone is ready, so EVERYONE READY is seen.
            if (_shown != null && Ready.Update())
                _shown = null;
        }

        private void OnGUI()
        {
            if (_shown != null)
                _report.Draw(_shown);
        }

        private void OnDestroy()
        {
            _harmony.UnpatchAll(_harmony.Id);
            Network.Dispose();
            _report.Dispose();
        }

        internal void OnResultReady(LevelResult result)
        {
            // A new result replaces one already on show and starts its ready count and reveal
            // over.
            _shown = result;
            Ready.Reset();
            _report.BeginReveal();
        }
    }
}
