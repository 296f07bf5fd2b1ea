/*
 * Exercises the plug-in end to end through World: each test builds a run, adds players, starts a
 * level, feeds in grabs, hits, battery drain or network events, steps frames and reads the
 * LevelResult that extraction produces. Players are looked up in results by name. Grabs and
 * toggles name a player by view id, 1001 for actor 1 and 2001 for actor 2. The state is static and
 * shared, so every test disposes its World before the next one builds another.
 */
using System.Linq;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace ShiftReport.Tests
{
    public class TrackingTests
    {
        [Fact]
        public void PluginLoadsWithItsSettingsAndHooks()
        {
            // The setting passed to World overrides its loaded value while the others keep their
            // defaults. Console output is captured because the loader's logger writes there.
            string output = World.Output(() =>
            {
                using (var world = new World(false, "KillBasePoints=25"))
                {
                    Assert.Same(world.Plugin, Plugin.Instance);
                    Assert.Equal(25, world.Plugin.KillBasePoints);
                    Assert.Equal(0.5f, world.Plugin.KillPerHealth);
                    Assert.True(world.Plugin.TrackEnergy);
                    // Loading must attach exactly one prefix and one postfix to ChangeLevel, the
                    // call that ends a level.
                    var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(RunManager), "ChangeLevel"));
                    Assert.Single(patches.Prefixes);
                    Assert.Single(patches.Postfixes);
                }
            });
            Assert.Contains("[Info   :Shift Report] Shift Report: loaded", output);
        }

        [Fact]
        public void LevelStartTracksPlayersOnlyInALevel()
        {
            using (var world = new World())
            {
                world.AddPlayer(1, "Ada");
                world.AddPlayer(2, "Ben");
                // A shop level must not start tracking; only a normal level does.
                RunManager.instance.levelIsShop = true;
                world.StartLevel();
                Assert.False(world.Plugin.Tracker.Active);

                RunManager.instance.levelIsShop = false;
                RunManager.instance.levelsCompleted = 3;
                world.StartLevel();
                Assert.True(world.Plugin.Tracker.Active);
                var result = world.Extract();
                // The day is levelsCompleted plus one, so 3 completed levels give day 4, and both
                // listed players are tracked.
                Assert.Equal(4, result.Day);
                Assert.Equal(new[] { "Ada", "Ben" }, result.Players.Select(p => p.Name).OrderBy(n => n));
            }
        }

        /// <summary>
        /// Valuables and boxes earn while held, a cart only while it holds items, and holding
        /// nothing earns nothing.
        /// </summary>
        [Theory]
        [InlineData("valuable", 0, true)]
        [InlineData("box", 0, true)]
        [InlineData("cart", 3, true)]
        [InlineData("cart", 0, false)]
        [InlineData("nothing", 0, false)]
        public void CarryingEarnsPointsAtTheSetRate(string held, int cartItems, bool earns)
        {
            // Step(5f) runs 100 frames of 0.05 s, so at 2 points a second a full hold earns 10;
            // the test also accepts 9.
            using (var world = new World(false, "CarryPointsPerSecond=2"))
            {
                var ada = world.AddPlayer(1, "Ada");
                world.StartLevel();
                PhysGrabObject item = held == "valuable" ? World.Item<ValuableObject>().GetComponent<PhysGrabObject>()
                    : held == "box" ? World.Item<ItemValuableBox>().GetComponent<PhysGrabObject>()
                    : World.Item<PhysGrabCart>().GetComponent<PhysGrabObject>();
                // Only a cart gets a load, so the cart rows differ just by itemsInCart.
                if (item.GetComponent<PhysGrabCart>() is PhysGrabCart cart)
                    cart.itemsInCart = cartItems;
                if (held != "nothing")
                    item.Grab(1001);
                world.Step(5f);
                int points = World.Stats(world.Extract(), "Ada").CarryPoints;
                if (earns)
                    Assert.InRange(points, 9, 10);
                else
                    Assert.Equal(0, points);
            }
        }

        [Fact]
        public void KillAfterAHitEarnsPointsByHealthAndType()
        {
            using (var world = new World())
            {
                var ada = world.AddPlayer(1, "Ada");
                world.StartLevel();
                // A heavy enemy with 100 health pays 90 under the default settings, with
                // KillPerHealth at 0.5.
                var health = Enemy(EnemyType.Heavy, 100);
                Hurt(ada, health, deathPit: false);
                world.Step(1f);
                health.Death();
                // Death runs twice, yet only one kill is counted, so a repeated death pays nothing
                // more.
                health.Death();
                var stats = World.Stats(world.Extract(), "Ada");
                Assert.Equal(1, stats.Kills);
                Assert.Equal(90, stats.KillPoints);
            }
        }

        [Fact]
        public void DeathPitOrStaleHitsEarnNoKill()
        {
            using (var world = new World())
            {
                var ada = world.AddPlayer(1, "Ada");
                world.StartLevel();
                var pitted = Enemy(EnemyType.Light, 50);
                Hurt(ada, pitted, deathPit: true);
                var stale = Enemy(EnemyType.Light, 50);
                Hurt(ada, stale, deathPit: false);
                // One enemy was hurt by a death pit, and the other's hit is 31 s old when it dies,
                // so neither gives Ada a kill.
                world.Step(31f);
                pitted.Death();
                stale.Death();
                Assert.Equal(0, World.Stats(world.Extract(), "Ada").Kills);
            }
        }

        [Fact]
        public void BatteryDrainGoesToTheRightPlayerAndKind()
        {
            using (var world = new World())
            {
                var ada = world.AddPlayer(1, "Ada");
                var ben = world.AddPlayer(2, "Ben");
                world.StartLevel();

                var drone = World.Item<ItemDrone>();
                drone.droneOwner = ada;
                // The drone's owner gets its drain as drone energy.
                world.Drain(World.Battery(drone), 20f);

                var gun = World.Item<ItemGun>();
                // 2001 is Ben's view id, so the gun's 30 goes to Ben as weapon energy.
                gun.GetComponent<PhysGrabObject>().Grab(2001);
                world.Drain(World.Battery(gun), 30f);

                var lamp = World.Item<ItemToggle>();
                var lampBattery = World.Battery(lamp);
                // Toggling with 1001 makes Ada the lamp's user, and its drain counts as her other
                // energy.
                lamp.ToggleItem(1001);
                world.Drain(lampBattery, 7f);

                // A battery on a part of a grabbed device falls back to the device's last grabber.
                var device = World.Item<ItemMelee>();
                var part = new GameObject().transform;
                part.parent = device.transform;
                device.GetComponent<PhysGrabObject>().Grab(2001);
                world.Drain(World.Battery(part), 11f);

                // No one owns, holds or toggled this valuable, so its 5 stays unattributed.
                world.Drain(World.Battery(World.Item<ValuableObject>()), 5f);

                var result = world.Extract();
                var a = World.Stats(result, "Ada");
                var b = World.Stats(result, "Ben");
                Assert.Equal(20f, a.DroneEnergy, 2);
                Assert.Equal(7f, a.OtherEnergy, 2);
                // Ada's total of 27 is her drone 20 plus her other 7.
                Assert.Equal(27f, a.Energy, 2);
                Assert.Equal(30f, b.WeaponEnergy, 2);
                Assert.Equal(11f, b.OtherEnergy, 2);
                Assert.Equal(5f, result.UnattributedEnergy, 2);
            }
        }

        [Fact]
        public void NoEnergyIsTrackedWithTrackEnergyOff()
        {
            using (var world = new World(false, "TrackEnergy=false"))
            {
                var ada = world.AddPlayer(1, "Ada");
                world.StartLevel();
                var drone = World.Item<ItemDrone>();
                drone.droneOwner = ada;
                world.Drain(World.Battery(drone), 20f);
                var result = world.Extract();
                Assert.Equal(0f, result.TotalEnergy);
            }
        }

        /// <summary>
        /// With players alive, a completed level is a victory whatever the extraction flag; all
        /// players dead is a loss even with both set.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, true)]
        [InlineData(false, true, false, true)]
        [InlineData(false, false, true, false)]
        [InlineData(true, true, true, false)]
        public void LevelEndDecidesVictory(bool extractionFlag, bool completed, bool allDead, bool victory)
        {
            using (var world = new World())
            {
                world.AddPlayer(1, "Ada");
                world.StartLevel();
                world.Step(1f);
                RoundDirector.instance.allExtractionPointsCompleted = extractionFlag;
                RunManager.instance.allPlayersDead = allDead;
                RunManager.instance.ChangeLevel(completed);
                Assert.Equal(victory, world.Result.Victory);
            }
        }

        [Fact]
        public void ResultHoldsTotalsAndASampleEveryTwoSeconds()
        {
            using (var world = new World())
            {
                world.AddPlayer(1, "Ada");
                world.StartLevel();
                world.Step(4.5f);
                var ben = world.AddPlayer(2, "Ben");
                World.Item<ValuableObject>().GetComponent<PhysGrabObject>().Grab(1001);
                world.Step(4.5f);
                var result = world.Extract();

                // The duration is the two 4.5 s steps added together.
                Assert.Equal(9f, result.Duration, 1);
                var ada = World.Stats(result, "Ada");
                // One at the start, one each 2 s of the 9 s, one at the end; Ben is padded.
                Assert.Equal(6, ada.PointSamples.Count);
                Assert.Equal(ada.Points, ada.PointSamples.Last());
                // Ben joins halfway and never grabs, since 1001 is Ada's id, so his points stay 0
                // and the total equals Ada's.
                var late = World.Stats(result, "Ben");
                Assert.Equal(new float[] { 0, 0, 0, 0, 0, 0 }, late.PointSamples);
                Assert.Equal(ada.Points, result.TotalPoints);
            }
        }

        [Fact]
        public void MasterResultReachesTheOtherPlayers()
        {
            byte[] payload;
            // On the master, Ben (view 2001) carries for 3 s, and extraction raises exactly one
            // event whose data is the encoded result.
            using (var master = new World(true))
            {
                master.AddPlayer(1, "Ada");
                master.AddPlayer(2, "Ben");
                master.StartLevel();
                World.Item<ValuableObject>().GetComponent<PhysGrabObject>().Grab(2001);
                master.Step(3f);
                master.Extract();
                payload = (byte[])PhotonNetwork.Raised.Single().CustomData;
            }
            using (var client = new World(true))
            {
                // Here the actors swap, with Ben as local actor 1 and Ada as actor 2, yet Ben's
                // carry points still arrive under his name.
                PhotonNetwork.IsMasterClient = false;
                client.AddPlayer(1, "Ben");
                client.AddPlayer(2, "Ada");
                client.StartLevel();
                // An event with code 171 from actor 2 ends local tracking, and the client takes on
                // the master's result marked Remote.
                PhotonNetwork.Deliver(new EventData { Code = 171, CustomData = payload, Sender = 2 });

                Assert.False(client.Plugin.Tracker.Active);
                Assert.True(client.Result.Remote);
                Assert.InRange(World.Stats(client.Result, "Ben").CarryPoints, 2, 3);
                // One frame of OnGUI is enough to draw the result screen.
                client.Step(0.1f);
                Assert.Contains("SHIFT COMPLETE", client.Screen);
            }
        }

        [Fact]
        public void StaleOrBrokenResultsChangeNothing()
        {
            using (var client = new World(true))
            {
                PhotonNetwork.IsMasterClient = false;
                client.AddPlayer(1, "Ben");
                client.StartLevel();
                // A result stamped with another day and a 40-byte payload that is no encoded
                // result are both ignored: tracking goes on and Result stays null.
                var otherDay = new LevelResult { Day = 2 };
                PhotonNetwork.Deliver(new EventData { Code = 171, CustomData = SnapshotCodec.Encode(otherDay), Sender = 2 });
                PhotonNetwork.Deliver(new EventData { Code = 171, CustomData = new byte[40], Sender = 2 });
                Assert.True(client.Plugin.Tracker.Active);
                Assert.Null(client.Result);

                // Only the master sends its own result.
                client.Extract();
                Assert.Empty(PhotonNetwork.Raised);
            }
        }

        /// <summary>
        /// Puts an Enemy of the given type and its EnemyHealth on one object, where Hurt finds the
        /// Enemy through GetComponent.
        /// </summary>
        private static EnemyHealth Enemy(EnemyType type, int health)
        {
            var enemy = new GameObject().AddComponent<Enemy>();
            enemy.Type = type;
            var component = enemy.gameObject.AddComponent<EnemyHealth>();
            component.health = health;
            return component;
        }

        /// <summary>
        /// Credits a hit on the enemy to the attacker through a HurtCollider; deathPit makes it a
        /// death-pit hit.
        /// </summary>
        private static void Hurt(PlayerAvatar attacker, EnemyHealth health, bool deathPit)
        {
            var collider = new GameObject().AddComponent<HurtCollider>();
            collider.hurtPlayer = attacker;
            collider.deathPit = deathPit;
            collider.EnemyHurt(health.GetComponent<Enemy>());
        }
    }
}
