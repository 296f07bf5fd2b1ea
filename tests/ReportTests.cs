/*
 * Run the plug-in end to end inside a World that each test creates with optional Setting=value
 * strings and disposes at the end; a test adds players, starts a level, ends it and steps frames,
 * then reads the texts the results screen drew through world.Screen. They cover the wording in
 * English and Russian, the Space hold, the ready count across two players, the finished graph and
 * the preview key.
 */
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace ShiftReport.Tests
{
    public class ReportTests
    {
        [Theory]
        [InlineData(false, true, "SHIFT COMPLETE", "TOTAL EARNED: 90 PTS", "MVP · HUNTER", "TEAM SUMMARY", "ENERGY SPENT", "HOLD SPACE · 1.5 SEC")]
        [InlineData(false, false, "SHIFT FAILED", "TOTAL EARNED: 90 PTS", "MVP · HUNTER", "TEAM SUMMARY", "ENERGY SPENT", "READY: 0/1")]
        [InlineData(true, true, "СМЕНА ЗАВЕРШЕНА", "ИТОГО ЗАРАБОТАНО: 90 ОЧКОВ", "ЛИДЕР · ОХОТНИК", "СВОДКА ПО БРИГАДЕ", "ЭНЕРГОЗАТРАТЫ", "ГОТОВЫ: 0/1")]
        public void ReportShowsTheFinishedLevel(bool russian, bool extracted, params string[] expected)
        {
            using (var world = new World(false, "UseRussian=" + russian))
            {
                var ada = world.AddPlayer(1, "Ada");
                // Two completed levels; the screen is expected to show a label reading exactly 3.
                RunManager.instance.levelsCompleted = 2;
                world.StartLevel();
                var enemy = new GameObject().AddComponent<Enemy>();
                enemy.Type = EnemyType.Heavy;
                // objectHurtPlayer credits the kill to Ada, whose title line is then expected to
                // read MVP · HUNTER.
                enemy.gameObject.AddComponent<EnemyHealth>().objectHurtPlayer = ada;
                enemy.GetComponent<EnemyHealth>().Death();
                // In the failed case allPlayersDead is set too, and the expected footer is the
                // ready count rather than the Space hint.
                RunManager.instance.allPlayersDead = !extracted;
                RunManager.instance.ChangeLevel(extracted);
                // Three seconds (60 frames) for the reveal before the screen is read.
                world.Step(3f);

                var screen = world.Screen.ToList();
                Assert.All(expected, text => Assert.Contains(text, screen));
                Assert.Contains("ADA", screen);
                Assert.Contains("3", screen);
            }
        }

        [Fact]
        public void HoldingSpaceMakesThePlayerReadyAndClosesTheReport()
        {
            using (var world = new World())
            {
                world.AddPlayer(1, "Ada");
                world.StartLevel();
                world.Extract();
                Input.SetKey(KeyCode.Space, true);
                // One second is under the default 1.5 s hold, so letting go leaves the player not
                // ready with progress back at 0.
                world.Step(1f);
                Input.SetKey(KeyCode.Space, false);
                world.Step(World.Frame);
                Assert.False(world.Plugin.Ready.LocalReady);
                Assert.Equal(0f, world.Plugin.Ready.HoldProgress);

                Input.SetKey(KeyCode.Space, true);
                // 1.6 s passes the hold; with one player that makes everyone ready, and 1.1 s
                // later the screen is expected to be empty.
                world.Step(1.6f);
                Assert.True(world.Plugin.Ready.AllReady);
                Assert.Contains("EVERYONE READY", world.Screen);
                world.Step(1.1f);
                Assert.Empty(world.Screen);
            }
        }

        [Fact]
        public void AnotherPlayersReadyCounts()
        {
            using (var world = new World(true))
            {
                world.AddPlayer(1, "Ada");
                world.AddPlayer(2, "Ben");
                world.StartLevel();
                world.Extract();
                Input.SetKey(KeyCode.Space, true);
                world.Step(1.6f);
                Assert.Contains("READY: 1/2", world.Screen);
                Assert.Contains("YOU ARE READY · WAITING", world.Screen);

                // The last raised event is Ada's ready; delivering it with sender 2 counts Ben as
                // ready.
                var ready = PhotonNetwork.Raised.Last();
                PhotonNetwork.Deliver(new EventData { Code = ready.Code, CustomData = ready.CustomData, Sender = 2 });
                world.Step(World.Frame);
                Assert.Contains("READY: 2/2", world.Screen);
                world.Step(1.1f);
                Assert.Empty(world.Screen);
            }
        }

        [Fact]
        public void GraphIsCompleteWhenTheDrawInEnds()
        {
            using (var world = new World())
            {
                world.AddPlayer(1, "Ada");
                world.StartLevel();
                world.Step(120f);
                world.Extract();
                world.Step(3f);

                var field = typeof(ReportUI).GetField("_graphPixels", BindingFlags.NonPublic | BindingFlags.Instance);
                var report = typeof(Plugin).GetField("_report", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(world.Plugin);
                // The pixels shown after the 3 s draw-in are copied, _graphHash is set to 0 and
                // one more frame is drawn; the test passes only if the buffer then equals the
                // copy.
                var shown = (Color32[])((Color32[])field.GetValue(report)).Clone();
                typeof(ReportUI).GetField("_graphHash", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(report, 0);
                world.Step(World.Frame);
                Assert.Equal((Color32[])field.GetValue(report), shown);
            }
        }

        [Fact]
        public void PreviewKeyShowsTheSampleReport()
        {
            using (var world = new World(false, "PreviewKey=F9"))
            {
                // PreviewKey=F9 moves the preview from F8; the sample total is expected with a
                // space between thousands.
                Input.SetKey(KeyCode.F9, true);
                world.Step(3f);
                Input.SetKey(KeyCode.F9, false);
                var screen = world.Screen.ToList();
                Assert.Contains("SPROCKET", screen);
                Assert.Contains("TOTAL EARNED: 1 080 PTS", screen);
            }
        }
    }
}
