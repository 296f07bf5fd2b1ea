/*
 * Runs a callback and turns any exception it throws into a warning in the plugin's log instead of
 * letting it propagate. Warnings are throttled per site string, so each site logs at most once
 * every ten seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ShiftReport
{
    internal static class Safe
    {
        private const float LogInterval = 10f;

        private static readonly Dictionary<string, float> LastLog = new Dictionary<string, float>(StringComparer.Ordinal);

        public static void Run(string site, Action action)
        {
            try { action(); }
            catch (Exception e) { Report(site, e); }
        }

        public static void Report(string site, Exception e)
        {
            var p = Plugin.Instance;
            // When no plugin instance exists, the exception is dropped without logging, and the
            // throttle timestamp is not updated.
            if (p == null)
                return;
            // Real time is used so the throttle keeps counting while game time is paused or
            // scaled.
            float now = Time.realtimeSinceStartup;
            if (LastLog.TryGetValue(site, out float last) && now - last < LogInterval)
                return;
            LastLog[site] = now;
            p.Log.LogWarning("Shift Report: " + site + " skipped (" + e.GetType().Name + ": " + e.Message + ")");
        }
    }
}
