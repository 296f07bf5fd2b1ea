using HarmonyLib;

namespace ShiftReport
{
    /// <summary>
    /// Harmony patches that hand the game's events to the tracker. Each runs inside Safe.Run with
    /// its own site name, so a failing hook never reaches the game.
    /// </summary>
    internal static class Hooks
    {
        public static void Apply(Harmony harmony)
        {
            Patch(harmony, typeof(LevelGenerator), "GenerateDone", postfix: nameof(LevelStarted));
            Patch(harmony, typeof(ItemBattery), "Start", postfix: nameof(BatteryStarted));
            Patch(harmony, typeof(PhysGrabObject), "Grab", postfix: nameof(Grabbed));
            Patch(harmony, typeof(ItemToggle), "ToggleItem", postfix: nameof(Toggled));
            // Prefixes, so the hit is stored before a death that the hit itself causes.
            Patch(harmony, typeof(HurtCollider), "EnemyHurt", prefix: nameof(EnemyHurt));
            Patch(harmony, typeof(EnemyHealth), "Death", prefix: nameof(EnemyDied));
            // Before the change the level still runs and RoundDirector knows about extraction;
            // after it, levelsCompleted has grown on an extraction.
            Patch(harmony, typeof(RunManager), "ChangeLevel", nameof(BeforeChangeLevel), nameof(AfterChangeLevel));
        }

        private static void Patch(Harmony harmony, System.Type type, string method, string prefix = null, string postfix = null)
        {
            harmony.Patch(AccessTools.Method(type, method),
                prefix: prefix != null ? new HarmonyMethod(typeof(Hooks), prefix) : null,
                postfix: postfix != null ? new HarmonyMethod(typeof(Hooks), postfix) : null);
        }

        private static StatsTracker Tracker => Plugin.Instance.Tracker;

        private static void LevelStarted()
        {
            Safe.Run("level start", () =>
            {
                if (SemiFunc.RunIsLevel())
                    Tracker.BeginLevel();
            });
        }

        private static void BatteryStarted(ItemBattery __instance)
        {
            Safe.Run("battery start", () => Tracker.RegisterBattery(__instance));
        }

        private static void Grabbed(PhysGrabObject __instance, int __0)
        {
            Safe.Run("grab", () => Tracker.RecordGrab(__instance, __0));
        }

        private static void Toggled(ItemToggle __instance)
        {
            Safe.Run("toggle", () => Tracker.RecordToggle(__instance));
        }

        private static void EnemyHurt(HurtCollider __instance, Enemy __0)
        {
            Safe.Run("enemy hurt", () => Tracker.RecordEnemyHit(__instance, __0));
        }

        private static void EnemyDied(EnemyHealth __instance)
        {
            Safe.Run("enemy death", () => Tracker.RecordEnemyDeath(__instance));
        }

        private static void BeforeChangeLevel()
        {
            Safe.Run("level outro", () => Tracker.TryFinalizeFromOutro());
        }

        private static void AfterChangeLevel()
        {
            Safe.Run("level exit", () => Tracker.HandleLevelExit());
        }
    }
}
