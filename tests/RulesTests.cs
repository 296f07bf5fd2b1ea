/*
 * Check the rules that need no running level: the snapshot codec's round trip and its rejection of
 * broken bytes, which titles each player earns, and that Safe.Run catches a throwing action and
 * limits its warning to once per interval. Most use TestData's sample result or small hand-built
 * ones.
 */
using System;
using System.Linq;
using Xunit;

namespace ShiftReport.Tests
{
    public class RulesTests
    {
        [Fact]
        public void SnapshotRoundTripKeepsTheResultAndOrdersPlayers()
        {
            var sent = TestData.Build();
            // Reversed first, so the expected order SPROCKET, RIVET, TRIGGER, SEMIBOT must come
            // from decoding rather than from the sent list.
            sent.Players.Reverse();
            Assert.True(SnapshotCodec.TryDecode(SnapshotCodec.Encode(sent), out var got));

            // A decoded result is marked Remote and has revision 0.
            Assert.True(got.Remote);
            Assert.Equal(0, got.Revision);
            Assert.Equal(new[] { "SPROCKET", "RIVET", "TRIGGER", "SEMIBOT" }, got.Players.Select(p => p.Name));
            Assert.Equal(1080, got.TotalPoints);
            Assert.Equal(8, got.TotalKills);
            // Energy is compared to 3 decimals since it is a float sum.
            Assert.Equal(sent.Players.Sum(p => p.Energy), got.TotalEnergy, 3);
            var sprocket = got.Players[0];
            Assert.Equal(21.7f, sprocket.DroneEnergy);
            Assert.Equal(31, sprocket.PointSamples.Count);
            Assert.Equal(620f, sprocket.PointSamples.Last());
        }

        [Theory]
        [InlineData("short")]
        [InlineData("magic")]
        [InlineData("version")]
        [InlineData("truncated")]
        public void SnapshotRejectsBrokenPayloads(string fault)
        {
            var sent = new LevelResult();
            sent.Players.Add(new PlayerStats());
            var bytes = SnapshotCodec.Encode(sent);
            // Header: magic 4, version 1, day 4, duration 4, victory 1, unattributed 4, count 1.
            switch (fault)
            {
                // A result with no players is the whole 19-byte header; one byte less is too short.
                case "short": bytes = SnapshotCodec.Encode(new LevelResult()).Take(18).ToArray(); break;
                // Inverting the first byte breaks the magic; byte 4, right after it, is the
                // version.
                case "magic": bytes[0] ^= 0xFF; break;
                case "version": bytes[4] = 2; break;
                // Dropping the last byte cuts the one player's record short.
                case "truncated": bytes = bytes.Take(bytes.Length - 1).ToArray(); break;
            }
            Assert.False(SnapshotCodec.TryDecode(bytes, out var result));
            // On failure TryDecode also hands back null.
            Assert.Null(result);
        }

        [Fact]
        public void TitlesGoToEveryLeaderAboveZero()
        {
            var result = new LevelResult();
            var ada = new PlayerStats { Name = "Ada", CarrySeconds = 40, Kills = 2, KillPoints = 20 };
            var ben = new PlayerStats { Name = "Ben", CarrySeconds = 60, Kills = 2, KillPoints = 20, Energy = 5 };
            result.Players.Add(ada);
            result.Players.Add(ben);

            // Both have 2 kills, so both get HUNTER; Ben alone leads carry time and energy, and
            // Ada's 0 energy earns her no POWER USER.
            Assert.Equal(new[] { "HUNTER" }, Titles.Build(result, ada, false));
            Assert.Equal(new[] { "MVP", "HAULER", "HUNTER", "POWER USER" }, Titles.Build(result, ben, false));
        }

        [Fact]
        public void AFailingHookIsCaughtAndLoggedOncePerInterval()
        {
            string output = World.Output(() =>
            {
                using (var world = new World())
                {
                    // The second failure, right after the first, is expected to log nothing; the
                    // third, 10.1 s of frames later, logs again, so two warnings in all.
                    Safe.Run("test site", () => throw new InvalidOperationException("boom"));
                    Safe.Run("test site", () => throw new InvalidOperationException("boom"));
                    world.Step(10.1f);
                    Safe.Run("test site", () => throw new InvalidOperationException("boom"));
                }
            });
            var warnings = output.Split('\n').Where(l => l.Contains("test site skipped (InvalidOperationException: boom)"));
            Assert.Equal(2, warnings.Count());
        }
    }
}
