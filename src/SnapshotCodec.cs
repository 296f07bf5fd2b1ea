/*
 * Converts a finished level result to a compact binary payload and back again. Encode writes a
 * fixed header with the day, duration, victory flag and unattributed energy, then a player count,
 * then each player's identity, stats and two sample series, each series preceded by its count.
 * TryDecode reads the fields in exactly the same order, checks the magic value, version and every
 * count against the same caps, marks the result as remote and recalculates it. Any change to the
 * field order or field types must be made in both methods together.
 */
using System;
using System.IO;
using System.Text;

namespace ShiftReport
{
    // Length-prefixed binary reader/writer pattern: fixed header, bounded reads, and
    // explicit array counts so truncated or hostile payloads fail instead of looping.
    internal static class SnapshotCodec
    {
        private const uint Magic = 0x31524853; // "SHR1", little-endian
        private const byte Version = 1;
        /// <summary>
        /// Encode silently drops players and samples beyond these caps, while TryDecode rejects any
        /// payload whose counts exceed them.
        /// </summary>
        private const int MaxPlayers = 16;
        private const int MaxSamples = 4096;
        /// <summary>
        /// The limit is measured in characters, not bytes. Encode clips before writing, and
        /// ReadString clips after reading, so an over-long string received from elsewhere is
        /// shortened rather than rejected.
        /// </summary>
        private const int MaxString = 96;

        public static byte[] Encode(LevelResult result)
        {
            // The capacity is only a starting estimate, and the stream grows as needed.
            using (var ms = new MemoryStream(512 + result.Players.Count * 512))
            using (var w = new BinaryWriter(ms, Encoding.UTF8, true))
            {
                // Header byte sizes are magic 4, version 1, day 4, duration 4, victory 1 and
                // unattributed energy 4, plus the count byte, giving the 19-byte minimum that
                // TryDecode checks. Revision is not part of the payload.
                w.Write(Magic);
                w.Write(Version);
                w.Write(result.Day);
                w.Write(result.Duration);
                w.Write(result.Victory);
                w.Write(result.UnattributedEnergy);
                int count = Math.Min(result.Players.Count, MaxPlayers);
                w.Write((byte)count);
                for (int i = 0; i < count && i < MaxPlayers; i++)
                {
                    var p = result.Players[i];
                    // BinaryWriter prefixes each string with its length, and ReadString relies on
                    // that prefix. Clip turns a null value into an empty string so the write
                    // cannot fail on null.
                    w.Write(Clip(p.Id));
                    w.Write(Clip(p.Name));
                    w.Write(p.Actor);
                    w.Write(p.CarrySeconds);
                    w.Write(p.KillPoints);
                    w.Write(p.Kills);
                    w.Write(p.Energy);
                    w.Write(p.WeaponEnergy);
                    w.Write(p.DroneEnergy);
                    w.Write(p.OtherEnergy);
                    // Sample counts are written as ushort. The 4096 cap fits well within that
                    // range, so the cast never wraps.
                    int n = Math.Min(p.PointSamples.Count, MaxSamples);
                    w.Write((ushort)n);
                    for (int s = 0; s < n; s++)
                        w.Write(p.PointSamples[s]);
                    n = Math.Min(p.EnergySamples.Count, MaxSamples);
                    w.Write((ushort)n);
                    for (int s = 0; s < n; s++)
                        w.Write(p.EnergySamples[s]);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        public static bool TryDecode(byte[] bytes, out LevelResult result)
        {
            result = null;
            // Payloads shorter than the 19-byte header of a result with no players are rejected
            // before any read.
            if (bytes == null || bytes.Length < 19)
                return false;
            try
            {
                // The stream is opened read-only over the caller's array.
                using (var ms = new MemoryStream(bytes, false))
                using (var r = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    if (r.ReadUInt32() != Magic)
                        return false;
                    if (r.ReadByte() != Version)
                        return false;
                    var decoded = new LevelResult
                    {
                        Day = r.ReadInt32(),
                        Duration = r.ReadSingle(),
                        Victory = r.ReadBoolean(),
                        UnattributedEnergy = r.ReadSingle(),
                        Remote = true
                    };
                    // The count is a single byte, so it ranges from 0 to 255, and any value above
                    // 16 rejects the whole payload.
                    int count = r.ReadByte();
                    if (count < 0 || count > MaxPlayers)
                        return false;
                    for (int i = 0; i < count; i++)
                    {
                        var p = new PlayerStats
                        {
                            Id = ReadString(r),
                            Name = ReadString(r),
                            Actor = r.ReadInt32(),
                            CarrySeconds = r.ReadSingle(),
                            KillPoints = r.ReadInt32(),
                            Kills = r.ReadInt32(),
                            Energy = r.ReadSingle(),
                            WeaponEnergy = r.ReadSingle(),
                            DroneEnergy = r.ReadSingle(),
                            OtherEnergy = r.ReadSingle()
                        };
                        int n = r.ReadUInt16();
                        if (n < 0 || n > MaxSamples)
                            return false;
                        for (int s = 0; s < n; s++)
                            p.PointSamples.Add(r.ReadSingle());
                        n = r.ReadUInt16();
                        if (n < 0 || n > MaxSamples)
                            return false;
                        for (int s = 0; s < n; s++)
                            p.EnergySamples.Add(r.ReadSingle());
                        decoded.Players.Add(p);
                    }
                    // Recalculate is run on the decoded result, as it is for locally finished
                    // results, before the result is handed out.
                    decoded.Recalculate();
                    result = decoded;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it keeps at most the first 96
        /// characters, so a 120-character name becomes 96 characters.
        /// </summary>
        private static string Clip(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Length > MaxString ? value.Substring(0, MaxString) : value;
        }

        private static string ReadString(BinaryReader reader)
        {
            string value = reader.ReadString();
            return value.Length > MaxString ? value.Substring(0, MaxString) : value;
        }
    }
}
