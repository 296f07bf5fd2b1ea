using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ShiftReport
{
    /// <summary>
    /// One level's outcome. Totals and the order of Players are set by Recalculate.
    /// </summary>
    internal sealed class LevelResult
    {
        public int Day { get; set; }
        public float Duration { get; set; }
        public bool Victory { get; set; }
        public bool Remote { get; set; }
        public int Revision { get; set; }
        public float UnattributedEnergy { get; set; }
        public List<PlayerStats> Players { get; } = new List<PlayerStats>();

        public int TotalPoints { get; private set; }
        public int TotalKills { get; private set; }
        public float TotalEnergy { get; private set; }

        /// <summary>
        /// Sums the players' totals and orders them by points, highest first, so Players[0] is the
        /// shift leader. Players with equal points keep their order.
        /// </summary>
        public void Recalculate()
        {
            var ordered = Players.OrderByDescending(p => p.Points).ToList();
            Players.Clear();
            Players.AddRange(ordered);
            TotalPoints = ordered.Sum(p => p.Points);
            TotalKills = ordered.Sum(p => p.Kills);
            TotalEnergy = ordered.Sum(p => p.Energy);
        }
    }

    internal sealed class PlayerStats
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Actor { get; set; }
        /// <summary>Already scaled by CarryPointsPerSecond, so it holds points, not seconds.</summary>
        public float CarrySeconds { get; set; }
        public int KillPoints { get; set; }
        public int Kills { get; set; }
        public float Energy { get; set; }
        public float WeaponEnergy { get; set; }
        public float DroneEnergy { get; set; }
        public float OtherEnergy { get; set; }
        public List<float> PointSamples { get; } = new List<float>();
        public List<float> EnergySamples { get; } = new List<float>();

        public int CarryPoints => Mathf.RoundToInt(CarrySeconds);
        public int Points => CarryPoints + KillPoints;

        /// <summary>
        /// Brings both sample lists up to n entries with zeros, as for a player who joined late.
        /// </summary>
        public void PadSamples(int n)
        {
            while (PointSamples.Count < n)
                PointSamples.Add(0f);
            while (EnergySamples.Count < n)
                EnergySamples.Add(0f);
        }
    }
}
