using System;
using System.Collections.Generic;

namespace ShiftReport
{
    /// <summary>
    /// The titles under a player's points: one for each of points, carrying, kills and energy
    /// spent in which this player is the team's best with a value above zero.
    /// </summary>
    internal static class Titles
    {
        public static List<string> Build(LevelResult result, PlayerStats player, bool russian)
        {
            var titles = new List<string>(4);
            Add(titles, result, player, p => p.Points, russian ? "ЛИДЕР" : "MVP");
            Add(titles, result, player, p => p.CarryPoints, russian ? "ГРУЗЧИК" : "HAULER");
            Add(titles, result, player, p => p.Kills, russian ? "ОХОТНИК" : "HUNTER");
            Add(titles, result, player, p => p.Energy, russian ? "ЭНЕРГЕТИК" : "POWER USER");
            return titles;
        }

        private static void Add(List<string> titles, LevelResult result, PlayerStats player, Func<PlayerStats, float> value, string title)
        {
            float own = value(player);
            if (own <= 0f)
                return;
            for (int i = 0; i < result.Players.Count; i++)
            {
                if (value(result.Players[i]) > own)
                    return;
            }
            titles.Add(title);
        }
    }
}
