/*
 * Paints a full-screen end-of-shift report with Unity's immediate-mode GUI and animates its
 * numbers, graph and bars. Each Draw call blacks out the screen and scales a fixed 1920x1080
 * canvas to fit. It then paints, back to front: background, header, player list, summary with a
 * points-over-time graph, energy breakdown, ready-up footer and a software cursor. A shared reveal
 * factor, restarted by BeginReveal and advanced by ComputeReveal at the start of every Draw,
 * scales the displayed values from zero to their final amounts. Textures, font and styles are
 * created lazily on the first Draw and released by Dispose. The graph is rasterised on the CPU
 * into a reused pixel array and uploaded only when a hash of its inputs changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ShiftReport
{
    /// <summary>
    /// Holds every drawing resource and the animation state for the report. Any exception during
    /// Draw permanently switches it off.
    /// </summary>
    internal sealed class ReportUI
    {
        // All geometry below this line is laid out on a fixed 1920x1080 canvas. The GUI matrix maps it onto
        // whatever resolution the game is running at.
        private const float CanvasWidth = 1920f;
        private const float CanvasHeight = 1080f;

        /// <summary>
        /// Theme colours for the canvas and panels. Bg fills the canvas itself, while the letterbox
        /// bars around it stay pure black.
        /// </summary>
        private static readonly Color Bg = new Color32(8, 9, 8, 255);
        private static readonly Color Panel = new Color32(16, 18, 16, 255);
        private static readonly Color InnerPanel = new Color32(22, 25, 22, 255);
        private static readonly Color HeaderBg = new Color32(12, 14, 12, 255);
        private static readonly Color Border = new Color32(232, 232, 226, 255);
        private static readonly Color Muted = new Color32(146, 152, 144, 255);
        private static readonly Color Green = new Color32(157, 255, 138, 255);
        private static readonly Color Orange = new Color32(255, 179, 71, 255);
        private static readonly Color Cyan = new Color32(103, 232, 249, 255);
        private static readonly Color Red = new Color32(255, 90, 78, 255);

        /// <summary>
        /// Players get a colour from this table through PlayerColor, using a key modulo its six
        /// entries. More than six players, or colliding keys, share colours.
        /// </summary>
        private static readonly Color[] Palette =
        {
            new Color32(238, 76, 66, 255),   // red
            new Color32(75, 158, 245, 255),  // blue
            new Color32(91, 214, 105, 255),  // green
            new Color32(245, 190, 70, 255),  // gold
            new Color32(190, 120, 245, 255), // violet
            new Color32(80, 220, 210, 255)   // teal
        };

        /// <summary>
        /// Supplies the logger, the language switch, the hold duration and the ready state read by
        /// the footer.
        /// </summary>
        private readonly Plugin _plugin;
        /// <summary>
        /// A 1x1 white texture that Fill tints with GUI.color to draw every solid rectangle. While
        /// it is null, Fill draws nothing.
        /// </summary>
        private Texture2D _white;
        private Texture2D _cursor;
        private Font _font;
        /// <summary>
        /// True only when the font was created here. Dispose then destroys it, and it never
        /// destroys the skin's shared font.
        /// </summary>
        private bool _ownsFont;

        /// <summary>
        /// Built once in EnsureInitialized with white text. The final colour comes from
        /// GUI.contentColor at draw time, so one style serves every tint.
        /// </summary>
        private GUIStyle _title;
        private GUIStyle _subtitle;
        private GUIStyle _section;
        private GUIStyle _label;
        private GUIStyle _small;
        private GUIStyle _tiny;
        private GUIStyle _name;
        private GUIStyle _points;
        private GUIStyle _right;
        private GUIStyle _center;

        /// <summary>
        /// Set before any resource is created. An exception thrown during initialisation is
        /// therefore not retried; _failed then stops all further drawing.
        /// </summary>
        private bool _initialized;
        private bool _failed;

        // Cached graph of per-player point totals.
        private Texture2D _graph;
        /// <summary>
        /// Pixel buffer kept between rebuilds and reallocated only when the texture size changes.
        /// </summary>
        private Color32[] _graphPixels;
        /// <summary>
        /// Hash of the inputs the current _graph image was built from. DrawGraph compares it with a
        /// fresh hash to decide whether to rebuild.
        /// </summary>
        private int _graphHash;
        private int _graphWidth;
        private int _graphHeight;

        // Animated count-up of numbers, graph draw-in and energy bars.
        private const float RevealDuration = 2.8f;
        /// <summary>
        /// Uses unscaled time, so the animation keeps running when Time.timeScale is zero or
        /// slowed.
        /// </summary>
        private float _revealStart;
        private bool _revealActive;
        /// <summary>
        /// Refreshed by BuildGraph from GraphMax each rebuild, so the initial value is replaced on
        /// the first build.
        /// </summary>
        private float _graphMax = 10f;
        /// <summary>
        /// Starts at 1, so before BeginReveal is called every value is shown at its full amount.
        /// </summary>
        private float _reveal = 1f;

        /// <summary>
        /// Only keeps the plugin reference. Unity objects are created later, inside the first Draw.
        /// </summary>
        public ReportUI(Plugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Restarts the animation from zero. Calling it again mid-animation starts over from the
        /// current time.
        /// </summary>
        internal void BeginReveal()
        {
            _revealStart = Time.unscaledTime;
            _reveal = 0f;
            _revealActive = true;
        }

        /// <summary>
        /// Applies a cubic ease-out to linear progress. At 1.4 s of 2.8 s, t = 0.5 and the reveal
        /// is 1 - 0.5³ = 0.875, so values move fast at first and settle slowly. Reaching t = 1
        /// clears _revealActive, after which calls return 1 without reading the clock.
        /// </summary>
        private float ComputeReveal()
        {
            if (!_revealActive)
            {
                return 1f;
            }

            float t = Mathf.Clamp01((Time.unscaledTime - _revealStart) / RevealDuration);

            if (t >= 1f)
            {
                _revealActive = false;
                _reveal = 1f;
                return 1f;
            }

            _reveal = 1f - Mathf.Pow(1f - t, 3f);
            return _reveal;
        }

        /// <summary>
        /// Draws one frame of the report for the given result. The GUI state it changes is restored
        /// before returning, even when drawing throws.
        /// </summary>
        internal void Draw(LevelResult result)
        {
            // After one failure nothing is drawn again, so a repeating error is logged once rather
            // than every frame.
            if (_failed)
            {
                return;
            }

            try
            {
                // Initialisation runs inside the try, so a failure while creating resources also
                // disables the report.
                EnsureInitialized();
                _reveal = ComputeReveal();

                // Saves the matrix, colours and depth that the drawing below overwrites; the
                // finally block puts them back for other GUI code.
                Matrix4x4 previousMatrix = GUI.matrix;
                Color previousColor = GUI.color;
                Color previousContent = GUI.contentColor;
                int previousDepth = GUI.depth;

                try
                {
                    // A lower GUI.depth draws on top of GUI elements with a higher depth, placing
                    // the report above other OnGUI output.
                    GUI.depth = -1000;
                    // The identity matrix lets this fill use real screen pixels, so it also covers
                    // the letterbox bars outside the scaled canvas.
                    GUI.matrix = Matrix4x4.identity;
                    Fill(new Rect(0f, 0f, Screen.width, Screen.height), Color.black);

                    // Uniform scale keeps the canvas aspect. For a 2560x1080 screen, min(1.333, 1)
                    // = 1 and offsetX = (2560 - 1920) / 2 = 320, giving 320-pixel bars left and
                    // right.
                    float scale = Mathf.Min(Screen.width / CanvasWidth, Screen.height / CanvasHeight);
                    // Guards against a zero-sized screen, where the scale would collapse the whole
                    // layout to nothing.
                    if (scale <= 0f)
                    {
                        scale = 1f;
                    }

                    float offsetX = (Screen.width - CanvasWidth * scale) * 0.5f;
                    float offsetY = (Screen.height - CanvasHeight * scale) * 0.5f;
                    // From here on, every Rect is in canvas units and is offset and scaled onto
                    // the screen.
                    GUI.matrix = Matrix4x4.TRS(new Vector3(offsetX, offsetY, 0f), Quaternion.identity, new Vector3(scale, scale, 1f));

                    // Order matters: later calls paint over earlier ones, so the cursor comes last
                    // to stay on top.
                    DrawBackground();
                    DrawHeader(result);
                    DrawPlayers(result);
                    DrawSummary(result);
                    DrawEnergy(result);
                    DrawFooter(result);
                    DrawCursor(offsetX, offsetY, scale);
                }
                finally
                {
                    GUI.matrix = previousMatrix;
                    GUI.color = previousColor;
                    GUI.contentColor = previousContent;
                    GUI.depth = previousDepth;
                }
            }
            catch (Exception ex)
            {
                // Logs the exception including its stack trace. Because _failed is set, this
                // happens once.
                _failed = true;
                _plugin.Log.LogError("Shift Report: UI error: " + ex);
            }
        }

        /// <summary>
        /// Releases the textures and, only if it was created here, the font. Fields are nulled so
        /// the references are dropped.
        /// </summary>
        internal void Dispose()
        {
            DestroyTexture(ref _white);
            DestroyTexture(ref _cursor);
            DestroyTexture(ref _graph);

            // A font taken from GUI.skin belongs to the skin and is left alone.
            if (_ownsFont && _font != null)
            {
                UnityEngine.Object.Destroy(_font);
            }

            _font = null;
            _ownsFont = false;
        }

        /// <summary>
        /// Creates textures, font and styles on first use, inside a GUI call, because GUI.skin is
        /// only available there.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            // HideAndDontSave keeps the texture out of the hierarchy and out of scene unloads, so
            // it lives until Dispose destroys it.
            _white = new Texture2D(1, 1, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            _white.SetPixel(0, 0, Color.white);
            _white.Apply(false, false);

            _cursor = CreateCursorTexture();

            // Ask Unity for real system fonts by name first. GUI.skin.font stays the last resort.
            _font = Font.CreateDynamicFontFromOSFont(
                new[] { "Arial", "Segoe UI", "Noto Sans", "DejaVu Sans", "Liberation Sans" },
                32);
            // Records whether a new font object exists, so Dispose knows whether it may destroy
            // it.
            _ownsFont = _font != null;

            if (_font == null)
            {
                _font = GUI.skin.font;
            }

            // Font sizes are in canvas units and are scaled together with everything else by
            // GUI.matrix.
            _title = Style(66, FontStyle.Bold, TextAnchor.MiddleCenter);
            _subtitle = Style(28, FontStyle.Bold, TextAnchor.MiddleCenter);
            _section = Style(20, FontStyle.Bold, TextAnchor.MiddleLeft);
            _label = Style(18, FontStyle.Normal, TextAnchor.MiddleLeft);
            _small = Style(14, FontStyle.Normal, TextAnchor.MiddleLeft);
            _tiny = Style(11, FontStyle.Normal, TextAnchor.MiddleLeft);
            _name = Style(23, FontStyle.Bold, TextAnchor.MiddleLeft);
            _points = Style(44, FontStyle.Bold, TextAnchor.MiddleLeft);
            _right = Style(16, FontStyle.Normal, TextAnchor.MiddleRight);
            _center = Style(15, FontStyle.Bold, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Clones the skin's label style, keeping its padding, and switches off wrapping with
        /// clipping enabled, so overlong text is cut at the rect edge instead of spilling into
        /// neighbouring panels.
        /// </summary>
        private GUIStyle Style(int size, FontStyle fontStyle, TextAnchor anchor)
        {
            return new GUIStyle(GUI.skin.label)
            {
                font = _font,
                fontSize = size,
                fontStyle = fontStyle,
                alignment = anchor,
                wordWrap = false,
                clipping = TextClipping.Clip,
                normal = { textColor = Color.white }
            };
        }

        private void DrawBackground()
        {
            // Covers the whole canvas first, so every panel below draws on a known colour.
            Fill(new Rect(0f, 0f, CanvasWidth, CanvasHeight), Bg);

            // Soft shading towards the top, built from stacked translucent bands.
            for (int i = 0; i < 14; i++)
            {
                // Bands all start at the top and grow 34 px taller each step while their alpha
                // falls. The top 90 px get all 14 layers (about 15% darkening); by 532 px down
                // only the faintest band remains. For example, i = 0 gives alpha 0.022 over 90 px,
                // and i = 13 gives about 0.0016 over 532 px.
                float alpha = 0.022f * (14 - i) / 14f;
                Fill(new Rect(0f, 0f, CanvasWidth, 90f + i * 34f), new Color(0f, 0f, 0f, alpha));
            }

            // Very light scanlines.
            for (int y = 0; y < CanvasHeight; y += 6)
            {
                // One dark line every 6 canvas pixels gives 180 scanlines over the 1080-pixel
                // height.
                Fill(new Rect(0f, y, CanvasWidth, 1f), new Color(0f, 0f, 0f, 0.045f));
            }
        }

        private void DrawHeader(LevelResult result)
        {
            // The accent colour turns the header border, badge, title and day red when the shift
            // was not a victory.
            Color accent = result.Victory ? Border : Red;

            Frame(new Rect(30f, 24f, 1860f, 168f), new Color(0.05f, 0.055f, 0.05f, 0.96f), accent, 2f);

            Frame(new Rect(48f, 42f, 104f, 104f), InnerPanel, accent, 3f);

            for (int i = 0; i < 5; i++)
            {
                // Five 9-pixel blocks, 20 px apart, alternate between the accent and muted colours
                // under the badge.
                Fill(new Rect(52f + i * 20f, 126f, 9f, 16f), i % 2 == 0 ? accent : Muted);
            }

            Label(new Rect(48f, 47f, 104f, 56f), "SR", _title, accent);

            string titleText = result.Victory ? L("СМЕНА ЗАВЕРШЕНА", "SHIFT COMPLETE") : L("СМЕНА ПРОВАЛЕНА", "SHIFT FAILED");
            ShadowLabel(new Rect(190f, 32f, 1370f, 84f), titleText, _title, accent);

            // The total counts up with the reveal, from 0 to result.TotalPoints.
            string total = L("ИТОГО ЗАРАБОТАНО: ", "TOTAL EARNED: ") + Num(Animated(result.TotalPoints)) + L(" ОЧКОВ", " PTS");
            Label(new Rect(190f, 112f, 1370f, 44f), total, _subtitle, Green);

            Frame(new Rect(1640f, 38f, 220f, 104f), InnerPanel, accent, 2f);
            Label(new Rect(1652f, 46f, 196f, 20f), L("ДЕНЬ", "DAY"), _tiny, Muted);
            // Invariant culture keeps the day number free of locale-specific digits or separators.
            Label(new Rect(1652f, 62f, 196f, 62f), result.Day.ToString(CultureInfo.InvariantCulture), _title, accent);

            HLine(30f, 204f, 1860f, accent, 1f);
        }

        private void DrawPlayers(LevelResult result)
        {
            // Left column: one card per player, with name, animated points, titles, and a stats
            // line.
            Rect panel = new Rect(40f, 214f, 430f, 776f);
            Frame(panel, Panel, Border, 2f);
            SectionHeader(panel, L("ПОКАЗАТЕЛИ БРИГАДЫ", "TEAM PERFORMANCE"), L("ИГРОКОВ: ", "PLAYERS: ") + result.Players.Count.ToString(CultureInfo.InvariantCulture));

            // An empty list shows a placeholder and returns early, which also keeps the row-height
            // division below from dividing by zero.
            if (result.Players.Count == 0)
            {
                Label(new Rect(panel.x + 20f, panel.y + 90f, panel.width - 40f, 30f), L("НЕТ ДАННЫХ", "NO DATA"), _label, Muted);
                return;
            }

            int count = result.Players.Count;
            float listTop = panel.y + 62f;
            float spacing = 10f;
            // Split the available height between the players so rows stay readable with 1-4 players
            // instead of hardcoding a row height that only fits on one screen size.
            float rowHeight = Mathf.Clamp((panel.height - (62f + 16f) - spacing * (count - 1)) / count, 96f, 158f);

            for (int i = 0; i < count; i++)
            {
                PlayerStats player = result.Players[i];
                // The colour comes from the player's identity, so the same player keeps the same
                // colour in every panel.
                Color color = PlayerColor(player, i);
                Rect row = new Rect(panel.x + 14f, listTop + i * (rowHeight + spacing), panel.width - 28f, rowHeight);
                Frame(row, InnerPanel, color, 2f);
                Fill(new Rect(row.x, row.y, 7f, row.height), color);

                // Truncate counts its ellipsis, so a name shows at most 18 characters, ellipsis
                // included.
                Label(new Rect(row.x + 20f, row.y + 8f, row.width - 32f, 28f), Truncate(player.Name, 18).ToUpperInvariant(), _name, Border);
                // Zero points are shown muted; anything above zero is green.
                Label(new Rect(row.x + 20f, row.y + 34f, row.width - 32f, 52f), Num(Animated(player.Points)), _points, player.Points > 0 ? Green : Muted);

                // The titles are joined with middle dots, and the joined line is cut to 34
                // characters.
                List<string> titles = Titles.Build(result, player, _plugin.UseRussian);
                string titlesText = string.Join(" · ", titles.ToArray());
                Label(new Rect(row.x + 20f, row.y + rowHeight - 48f, row.width - 32f, 20f), Truncate(titlesText, 34), _small, color);

                // Every figure in this line passes through Animated, so it counts up together with
                // the header total.
                string line2 = L("ПЕРЕНОС ", "CARRY ") + Num(Animated(player.CarryPoints)) + L(" · УБИЙСТВА ", " · KILLS ")
                    + Animated(player.Kills).ToString(CultureInfo.InvariantCulture) + " (+" + Num(Animated(player.KillPoints)) + ")"
                    + L(" · ЭНЕРГИЯ ", " · ENERGY ") + Num(Animated(player.Energy));
                Label(new Rect(row.x + 20f, row.y + rowHeight - 25f, row.width - 32f, 18f), Truncate(line2, 54), _tiny, Muted);
            }
        }

        private void DrawSummary(LevelResult result)
        {
            // Centre column: KPI tiles, the points graph with its axis labels, shift time and
            // leader.
            Rect panel = new Rect(500f, 214f, 880f, 776f);
            Frame(panel, Panel, Border, 2f);
            SectionHeader(panel, L("СВОДКА ПО БРИГАДЕ", "TEAM SUMMARY"), L("ДИНАМИКА", "TIMELINE"));

            Kpi(new Rect(520f, 282f, 250f, 92f), L("ВСЕГО ОЧКОВ", "TOTAL POINTS"), Num(Animated(result.TotalPoints)), Green);
            Kpi(new Rect(790f, 282f, 250f, 92f), L("УБИЙСТВ", "KILLS"), Animated(result.TotalKills).ToString(CultureInfo.InvariantCulture), Border);
            Kpi(new Rect(1060f, 282f, 300f, 92f), L("ЭНЕРГИИ", "ENERGY"), Num(Animated(result.TotalEnergy)), Orange);

            Label(new Rect(520f, 394f, 300f, 24f), L("ОЧКИ ПО ВРЕМЕНИ", "POINTS OVER TIME"), _small, Muted);
            DrawLegend(result, 745f, 393f);

            Rect plot = new Rect(570f, 430f, 760f, 350f);
            Frame(new Rect(plot.x - 4f, plot.y - 4f, plot.width + 8f, plot.height + 8f), InnerPanel, new Color(0.24f, 0.27f, 0.24f, 1f), 1f);
            DrawGraph(result, plot);

            // Axis labels use the same rounded maximum that BuildGraph scales the curves by, so
            // the labels line up with the drawn lines.
            float maxPoints = GraphMax(result);
            Label(new Rect(520f, plot.y - 6f, 42f, 20f), Num(maxPoints), _right, Muted);
            Label(new Rect(520f, plot.y + plot.height * 0.5f - 10f, 42f, 20f), Num(maxPoints * 0.5f), _right, Muted);
            Label(new Rect(520f, plot.y + plot.height - 12f, 42f, 20f), "0", _right, Muted);

            // Five time ticks sit at 0, 25, 50, 75 and 100% of the duration. For 600 s they read
            // 00:00, 02:30, 05:00, 07:30 and 10:00.
            for (int f = 0; f <= 4; f++)
            {
                float frac = f / 4f;
                float x = plot.x + plot.width * frac;
                string time = FormatTime(result.Duration * frac);
                Label(new Rect(x - 34f, plot.y + plot.height + 6f, 68f, 20f), time, _tiny, Muted);
            }

            Frame(new Rect(520f, 820f, 840f, 58f), InnerPanel, new Color(0.25f, 0.28f, 0.25f, 1f), 1f);
            Label(new Rect(534f, 832f, 260f, 18f), L("ВРЕМЯ СМЕНЫ", "SHIFT TIME"), _tiny, Muted);
            Label(new Rect(534f, 846f, 260f, 28f), FormatTime(result.Duration), _section, Border);

            // The first list entry is shown as leader. This method does not sort, so the incoming
            // order decides who that is.
            if (result.Players.Count > 0)
            {
                PlayerStats leader = result.Players[0];
                Label(new Rect(820f, 832f, 520f, 18f), L("ЛИДЕР СМЕНЫ", "SHIFT LEADER"), _tiny, Muted);
                Label(new Rect(820f, 846f, 520f, 28f), Truncate(leader.Name, 20) + "  ·  " + Num(Animated(leader.Points)) + L(" ОЧКОВ", " PTS"), _label, PlayerColor(leader, 0));
            }

            Label(new Rect(520f, 900f, 840f, 22f), L("ДАННЫЕ СМЕНЫ ЗАФИКСИРОВАНЫ", "SHIFT DATA LOCKED"), _tiny, Muted);
        }

        private void DrawEnergy(LevelResult result)
        {
            // Right column: total energy, then one bar per player, split into weapon, drone, and
            // other use.
            Rect panel = new Rect(1410f, 214f, 470f, 776f);
            Frame(panel, Panel, Border, 2f);
            SectionHeader(panel, L("ЭНЕРГОЗАТРАТЫ", "ENERGY SPENT"), L("БАТАРЕИ", "BATTERIES"));

            Label(new Rect(1430f, 286f, 430f, 20f), L("ВСЕГО ПОТРАЧЕНО", "TOTAL SPENT"), _tiny, Muted);
            Label(new Rect(1430f, 304f, 430f, 68f), Num(Animated(result.TotalEnergy)), _title, Orange);
            Label(new Rect(1430f, 370f, 430f, 22f), L("ЕДИНИЦ ЭНЕРГИИ", "ENERGY UNITS"), _small, Muted);

            HLine(1430f, 404f, 430f, new Color(0.25f, 0.28f, 0.25f, 1f), 1f);

            // Starting at 1 keeps the divisor above zero. It also means energies below 1 give
            // partial bars; 0.5, for example, fills half.
            float maxEnergy = 1f;
            for (int i = 0; i < result.Players.Count; i++)
            {
                if (result.Players[i].Energy > maxEnergy)
                {
                    maxEnergy = result.Players[i].Energy;
                }
            }

            if (result.Players.Count == 0)
            {
                Label(new Rect(1430f, 430f, 430f, 26f), L("НЕТ ДАННЫХ", "NO DATA"), _label, Muted);
            }
            else
            {
                for (int i = 0; i < result.Players.Count; i++)
                {
                    PlayerStats player = result.Players[i];
                    Color color = PlayerColor(player, i);
                    // Rows are 74 canvas units apart, starting at 428.
                    float y = 428f + i * 74f;

                    Label(new Rect(1430f, y, 120f, 22f), Truncate(player.Name, 12).ToUpperInvariant(), _small, color);
                    Label(new Rect(1430f, y + 21f, 120f, 16f), Num(Animated(player.Energy)), _tiny, Muted);

                    Rect barBg = new Rect(1552f, y + 5f, 250f, 22f);
                    Frame(barBg, new Color(0.07f, 0.08f, 0.07f, 1f), new Color(0.3f, 0.33f, 0.3f, 1f), 1f);

                    // Three-way split of this player's drain: weapons, eye drones and everything else.
                    float animatedEnergy = player.Energy * _reveal;

                    // The bar is drawn only once the animated energy passes 0.01. Since _reveal is
                    // at most 1, player.Energy is then above zero as well, so the ratios below
                    // have a non-zero divisor.
                    if (animatedEnergy > 0.01f)
                    {
                        // Example: Energy 40, max 80 and full reveal give 250 × 0.5 = 125 px.
                        // Weapon 25 takes 78.1 px, drone 10 takes 31.25 px and the rest 15.6 px.
                        float totalWidth = barBg.width * Mathf.Clamp01(animatedEnergy / maxEnergy);
                        float weaponWidth = totalWidth * (player.WeaponEnergy / player.Energy);
                        float droneWidth = totalWidth * (player.DroneEnergy / player.Energy);
                        // Clamped at zero, so weapon and drone shares that already exceed the
                        // total leave no negative-width segment.
                        float otherWidth = Mathf.Max(0f, totalWidth - weaponWidth - droneWidth);

                        Fill(new Rect(barBg.x + 1f, barBg.y + 1f, weaponWidth, barBg.height - 2f), Orange);
                        Fill(new Rect(barBg.x + 1f + weaponWidth, barBg.y + 1f, droneWidth, barBg.height - 2f), Cyan);
                        Fill(new Rect(barBg.x + 1f + weaponWidth + droneWidth, barBg.y + 1f, otherWidth, barBg.height - 2f), Muted);
                    }

                    Label(new Rect(1810f, y + 2f, 52f, 22f), Num(Animated(player.Energy)), _right, Border);
                }
            }

            HLine(1430f, 790f, 430f, new Color(0.25f, 0.28f, 0.25f, 1f), 1f);
            LegendSwatch(new Rect(1430f, 810f, 12f, 12f), Orange, L("ОРУЖИЕ", "WEAPONS"));
            LegendSwatch(new Rect(1560f, 810f, 12f, 12f), Cyan, L("ДРОНЫ", "DRONES"));
            LegendSwatch(new Rect(1690f, 810f, 12f, 12f), Muted, L("ПРОЧЕЕ", "OTHER"));
            Label(new Rect(1430f, 840f, 430f, 18f), L("РАСХОД БАТАРЕЙ: ВЫСТРЕЛЫ, ЛУЧИ, ДРОНЫ", "BATTERY DRAIN: SHOTS, BEAMS, DRONES"), _tiny, Muted);

            // Energy not attributed to any player is shown, in red, only above 0.05.
            if (result.UnattributedEnergy > 0.05f)
            {
                Label(new Rect(1430f, 864f, 430f, 18f), L("НЕ УЧТЕНО: ", "UNACCOUNTED: ") + Num(result.UnattributedEnergy * _reveal), _tiny, Red);
            }

            Label(new Rect(1430f, 900f, 430f, 18f), L("ЭНЕРГИЯ НЕ ДАЁТ ОЧКОВ", "ENERGY DOES NOT GRANT POINTS"), _tiny, Muted);
        }

        private void DrawFooter(LevelResult result)
        {
            // The left footer text uses the raw totals, not the animated ones, so it shows final
            // figures from the first frame.
            Frame(new Rect(40f, 1000f, 1840f, 50f), HeaderBg, Border, 1f);
            Label(new Rect(56f, 1014f, 500f, 24f), L("СМЕНА №", "SHIFT #") + result.Day.ToString(CultureInfo.InvariantCulture) + "  ·  " + FormatTime(result.Duration) + "  ·  " + result.TotalPoints.ToString(CultureInfo.InvariantCulture) + L(" ОЧКОВ", " PTS"), _small, Muted);

            // The ready state is read once here, so every footer element uses the same snapshot
            // for this frame.
            bool localReady = _plugin.Ready.LocalReady;
            bool allReady = _plugin.Ready.AllReady;
            int readyCount = _plugin.Ready.ReadyCount;
            int expected = _plugin.Ready.Expected;

            // Priority: everyone ready, then the local player ready, otherwise the hold prompt
            // with the configured hold time.
            string requestText = allReady
                ? L("ВСЕ ГОТОВЫ", "EVERYONE READY")
                : localReady
                    ? L("ВЫ ГОТОВЫ · ЖДЁМ ОСТАЛЬНЫХ", "YOU ARE READY · WAITING")
                    : L("УДЕРЖИВАЙТЕ ПРОБЕЛ · ", "HOLD SPACE · ") + _plugin.ReadyHoldSeconds.ToString("0.0", CultureInfo.InvariantCulture) + L(" СЕК", " SEC");
            Color requestColor = allReady ? Green : localReady ? Green : Border;

            Label(new Rect(560f, 1004f, 700f, 20f), requestText, _center, requestColor);

            Rect barBg = new Rect(610f, 1028f, 600f, 10f);
            Frame(barBg, new Color(0.07f, 0.08f, 0.07f, 1f), new Color(0.3f, 0.33f, 0.3f, 1f), 1f);

            // A full bar once everyone is ready; otherwise the bar follows the hold progress.
            // Green marks a completed state, and orange a hold in progress.
            float fill = allReady ? 1f : _plugin.Ready.HoldProgress;
            if (fill > 0f)
            {
                Fill(new Rect(barBg.x + 1f, barBg.y + 1f, (barBg.width - 2f) * fill, barBg.height - 2f), (localReady || allReady) ? Green : Orange);
            }

            Label(new Rect(1560f, 1004f, 300f, 38f), L("ГОТОВЫ: ", "READY: ") + readyCount.ToString(CultureInfo.InvariantCulture) + "/" + expected.ToString(CultureInfo.InvariantCulture), _section, allReady ? Green : Border);

            // This hint is shown only while the local player still has to hold.
            if (!localReady && !allReady)
            {
                Label(new Rect(1560f, 1034f, 300f, 14f), L("ЗАЖМИ КЛАВИШУ ДО КОНЦА", "HOLD UNTIL THE BAR FILLS"), _tiny, Muted);
            }
        }

        /// <summary>
        /// Draws the arrow cursor inside the scaled canvas by turning the mouse position back into
        /// canvas units.
        /// </summary>
        private void DrawCursor(float offsetX, float offsetY, float scale)
        {
            if (_cursor == null)
            {
                return;
            }

            Vector3 mouse = Input.mousePosition;
            float gx = (mouse.x - offsetX) / scale;
            // Input.mousePosition counts y from the bottom of the screen and GUI counts from the
            // top, so y is flipped before the offset and scale are undone.
            float gy = (Screen.height - mouse.y - offsetY) / scale;

            // The cursor is hidden once it is more than 40 canvas units outside the canvas, such
            // as deep in a letterbox bar.
            if (gx < -40f || gy < -40f || gx > CanvasWidth + 40f || gy > CanvasHeight + 40f)
            {
                return;
            }

            // The arrow tip sits at texture (4, 46), about (2.8, 1.4) in the 34-pixel rect, since
            // the bottom texture row is drawn at the bottom. The -3/-2 offset puts the tip within
            // a pixel of the pointer.
            GUI.DrawTexture(new Rect(gx - 3f, gy - 2f, 34f, 34f), _cursor);
        }

        /// <summary>
        /// Builds the 48x48 cursor image in memory from polygons, so no image asset is needed.
        /// </summary>
        private static Texture2D CreateCursorTexture()
        {
            // Every pixel starts fully transparent, so only the polygons end up visible.
            Color32[] pixels = new Color32[48 * 48];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(0, 0, 0, 0);
            }

            // 7-point arrow with a concave notch. Both fills below go through FillPolygon, which evaluates
            // the boundary at pixel centres and is correct for concave outlines.
            Vector2[] arrow =
            {
                new Vector2(4f, 46f),
                new Vector2(44f, 28f),
                new Vector2(25f, 24f),
                new Vector2(34f, 4f),
                new Vector2(22f, 4f),
                new Vector2(14f, 22f),
                new Vector2(4f, 12f)
            };

            // Black outline first (expanded outwards), then the orange fill.
            FillPolygon(pixels, 48, 48, Expand(arrow, 2.4f), new Color32(8, 8, 8, 255));
            // The fill covers the inside of the expanded outline, leaving a dark ring about 2.4 px
            // wide around it.
            FillPolygon(pixels, 48, 48, arrow, new Color32(255, 138, 26, 255));

            // Lighter tip spark.
            Vector2[] spark =
            {
                new Vector2(8f, 38f),
                new Vector2(18f, 33f),
                new Vector2(12f, 28f)
            };
            // Drawn after the main fill, so it overwrites part of the orange.
            FillPolygon(pixels, 48, 48, spark, new Color32(255, 205, 120, 255));

            Texture2D texture = new Texture2D(48, 48, TextureFormat.RGBA32, false);
            texture.hideFlags = HideFlags.HideAndDontSave;
            // Bilinear filtering smooths the 48-pixel image, which is drawn at 34 canvas units.
            // Clamp stops samples at the edge from wrapping onto the opposite side.
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            return texture;
        }

        /// <summary>
        /// Moves each vertex outward along its direction from the vertex average. It is not a true
        /// edge offset, so the outline's thickness varies along the sides. An empty array gives an
        /// empty result.
        /// </summary>
        private static Vector2[] Expand(Vector2[] points, float amount)
        {
            Vector2 centre = Vector2.zero;
            for (int i = 0; i < points.Length; i++)
            {
                centre += points[i];
            }

            centre /= points.Length;

            Vector2[] expanded = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                expanded[i] = points[i] + (points[i] - centre).normalized * amount;
            }

            return expanded;
        }

        /// <summary>
        /// Scanline fill of a polygon in a bottom-up pixel buffer, indexed y * width + x. It uses
        /// even-odd spans, so concave shapes fill correctly and self-overlaps cancel.
        /// </summary>
        private static void FillPolygon(Color32[] pixels, int width, int height, Vector2[] points, Color32 color)
        {
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            for (int i = 0; i < points.Length; i++)
            {
                minY = Mathf.Min(minY, points[i].y);
                maxY = Mathf.Max(maxY, points[i].y);
            }

            List<float> crossings = new List<float>(8);
            // Only rows the polygon can touch are visited, clipped to the buffer.
            int bottom = Mathf.Max(0, Mathf.FloorToInt(minY));
            int top = Mathf.Min(height - 1, Mathf.CeilToInt(maxY));

            for (int y = bottom; y <= top; y++)
            {
                float sampleY = y + 0.5f;
                crossings.Clear();

                // Collect every edge crossing of a horizontal line through the row centre.
                for (int i = 0; i < points.Length; i++)
                {
                    Vector2 a = points[i];
                    Vector2 b = points[(i + 1) % points.Length];

                    // The half-open test counts a vertex shared by two edges once, and skips
                    // horizontal edges, which would otherwise divide by zero in t.
                    if ((a.y <= sampleY && b.y > sampleY) || (b.y <= sampleY && a.y > sampleY))
                    {
                        float t = (sampleY - a.y) / (b.y - a.y);
                        crossings.Add(a.x + t * (b.x - a.x));
                    }
                }

                // Sorted crossings pair up into inside spans: first to second, third to fourth,
                // and so on.
                crossings.Sort();

                // Fill between successive crossings. This needs no global interior test and is therefore
                // exact for concave outlines.
                for (int i = 0; i + 1 < crossings.Count; i += 2)
                {
                    // A pixel is filled when its centre (x + 0.5) lies between the two crossings.
                    // Crossings 4.3 and 10.6 give ceil(3.8) = 4 to floor(10.1) = 10.
                    int xStart = Mathf.Max(0, Mathf.CeilToInt(crossings[i] - 0.5f));
                    int xEnd = Mathf.Min(width - 1, Mathf.FloorToInt(crossings[i + 1] - 0.5f));

                    for (int x = xStart; x <= xEnd; x++)
                    {
                        pixels[y * width + x] = color;
                    }
                }
            }
        }

        private void DrawLegend(LevelResult result, float x, float y)
        {
            // At most four legend entries, 150 units apart from x = 745, so the last one ends
            // inside the summary panel.
            float cursor = x;
            for (int i = 0; i < result.Players.Count && i < 4; i++)
            {
                PlayerStats player = result.Players[i];
                Color color = PlayerColor(player, i);
                Fill(new Rect(cursor, y + 5f, 10f, 10f), color);
                Label(new Rect(cursor + 15f, y, 130f, 20f), Truncate(player.Name, 13), _tiny, Muted);
                cursor += 150f;
            }
        }

        private void DrawGraph(LevelResult result, Rect plot)
        {
            // The texture size follows the plot in canvas units (760x350), not screen pixels, with
            // a minimum of 16.
            int textureWidth = Mathf.Max(16, Mathf.RoundToInt(plot.width));
            int textureHeight = Mathf.Max(16, Mathf.RoundToInt(plot.height));

            // Draw progress is bucketed into 24 steps so the software raster only rebuilds when the
            // bucket changes rather than every frame. Rounding down keeps bucket 24 for the full
            // reveal alone, so the finished graph is always rebuilt.
            int revealBucket = _revealActive ? Mathf.FloorToInt(_reveal * 24f) : 24;
            int hash = GraphHash(result, revealBucket);

            if (_graph == null || _graphWidth != textureWidth || _graphHeight != textureHeight || _graphHash != hash)
            {
                // The image is built from the current _reveal rather than the bucket, so it
                // matches the reveal at the moment of the rebuild.
                BuildGraph(result, textureWidth, textureHeight, hash, _reveal);
            }

            if (_graph != null)
            {
                // The texture is stretched over the plot rect, and alpha blending is off because
                // the image is fully opaque.
                GUI.DrawTexture(plot, _graph, ScaleMode.StretchToFill, false);
            }

            if (_revealActive)
            {
                // Bright leading edge that sweeps in from the left alongside the line.
                float edgeX = plot.x + plot.width * _reveal;
                // The leading edge and its marker sit at the current reveal fraction of the plot
                // width.
                Fill(new Rect(edgeX - 1f, plot.y, 2f, plot.height), new Color(0.62f, 1f, 0.54f, 0.55f));
                Fill(new Rect(edgeX - 3f, plot.y + plot.height * 0.5f - 3f, 6f, 6f), Green);
            }
            else
            {
                // Idle sweep so a finished graph still feels alive.
                float sweep = Mathf.Repeat(Time.unscaledTime * 0.09f, 1f);
                Fill(new Rect(plot.x + plot.width * sweep, plot.y, 1f, plot.height), new Color(0.55f, 1f, 0.54f, 0.07f));
            }
        }

        /// <summary>
        /// Multiply-by-397 mixing of the values that decide the image. A rebuild happens only when
        /// the duration, bucket, player count, or a player's points, sample count or Id changes.
        /// Changing sample values alone keeps the cached image.
        /// </summary>
        private int GraphHash(LevelResult result, int revealBucket)
        {
            int h = result.Duration.GetHashCode();
            h = h * 397 + revealBucket;
            h = h * 397 + result.Players.Count;
            for (int i = 0; i < result.Players.Count; i++)
            {
                PlayerStats player = result.Players[i];
                h = h * 397 + player.Points;
                h = h * 397 + player.PointSamples.Count;
                h = h * 397 + player.Id.GetHashCode();
            }

            return h;
        }

        /// <summary>
        /// Rounds the highest sample up to a tidy axis maximum, never below 10. Examples: 37
        /// becomes 40, 130 becomes 150, 1234 becomes 1300 and 2100 becomes 2500; with no samples
        /// the result is 20.
        /// </summary>
        private float GraphMax(LevelResult result)
        {
            float max = 0f;
            for (int i = 0; i < result.Players.Count; i++)
            {
                List<float> samples = result.Players[i].PointSamples;
                for (int j = 0; j < samples.Count; j++)
                {
                    if (samples[j] > max)
                    {
                        max = samples[j];
                    }
                }
            }

            float maxValue = Mathf.Max(10f, max);

            if (maxValue <= 100f)
            {
                return Mathf.Ceil(maxValue / 20f) * 20f;
            }

            if (maxValue <= 500f)
            {
                return Mathf.Ceil(maxValue / 50f) * 50f;
            }

            if (maxValue <= 2000f)
            {
                return Mathf.Ceil(maxValue / 100f) * 100f;
            }

            return Mathf.Ceil(maxValue / 500f) * 500f;
        }

        private void BuildGraph(LevelResult result, int width, int height, int hash, float reveal)
        {
            // The buffer and texture are recreated only when the size changes; otherwise both are
            // reused.
            if (_graph == null || _graphWidth != width || _graphHeight != height)
            {
                DestroyTexture(ref _graph);
                _graphPixels = new Color32[width * height];
            }

            _graphHash = hash;
            _graphWidth = width;
            _graphHeight = height;
            _graphMax = GraphMax(result);
            Color32[] pixels = _graphPixels;
            float maxPoints = _graphMax;

            Color32 background = new Color32(13, 15, 13, 255);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = background;
            }

            Color32 grid = new Color(0.18f, 0.2f, 0.18f, 1f);
            for (int i = 1; i <= 4; i++)
            {
                // Grid lines sit at fifths of the width; for 760 px, that is x = 152, 304, 455 and
                // 607. The time labels sit at quarters, so the two do not line up.
                int x = Mathf.RoundToInt((width - 1) * (i / 5f));
                DrawVLine(pixels, width, height, x, 0, height - 1, grid);
            }

            for (int i = 1; i <= 4; i++)
            {
                // Texture row 0 is drawn at the bottom, so y = 0 is the zero line and larger
                // values move up.
                int y = Mathf.RoundToInt((height - 1) * (i / 5f));
                DrawHLine(pixels, width, height, y, 0, width - 1, grid);
            }

            for (int p = 0; p < result.Players.Count; p++)
            {
                PlayerStats player = result.Players[p];
                List<float> samples = player.PointSamples;
                if (samples.Count == 0)
                {
                    continue;
                }

                Color32 color = PlayerColor(player, p);

                int lastX = -1;
                int lastY = -1;

                // The draw-in reveals the leading segments first. Each sample index maps to its own
                // x position because the reveal only ever covers the start of the run.
                int drawnSamples = Mathf.Clamp(Mathf.CeilToInt(samples.Count * Mathf.Clamp01(reveal)), 1, samples.Count);

                // At a reveal close to zero nothing is drawn, which overrides the one-sample
                // minimum above.
                if (reveal <= 0.001f)
                {
                    drawnSamples = 0;
                }

                for (int i = 0; i < drawnSamples; i++)
                {
                    // A single sample maps to x = 0, avoiding a division by zero.
                    float frac = samples.Count <= 1 ? 0f : (float)i / (samples.Count - 1);
                    int x = Mathf.RoundToInt(frac * (width - 1));
                    // Values are clamped into [0, max] first. Sample 75 with max 100 on a
                    // 350-pixel texture gives 0.75 × 349 = 261.75, which rounds to 262.
                    int y = Mathf.RoundToInt(Mathf.Clamp(samples[i], 0f, maxPoints) / maxPoints * (height - 1));

                    if (lastX >= 0)
                    {
                        DrawLine(pixels, width, height, lastX, lastY, x, y, color, 2);
                    }

                    lastX = x;
                    lastY = y;
                }

                if (lastX >= 0)
                {
                    // The dot marks the newest drawn sample, so it travels with the draw-in.
                    FillCircle(pixels, width, height, lastX, lastY, 3, color);
                }
            }

            // Start the curve from a readable baseline.
            DrawHLine(pixels, width, height, 0, 0, width - 1, new Color(0.35f, 0.38f, 0.35f, 1f));

            // The texture is created once per size and then refilled in place.
            if (_graph == null)
            {
                _graph = new Texture2D(width, height, TextureFormat.RGBA32, false)
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
                _graph.filterMode = FilterMode.Bilinear;
                _graph.wrapMode = TextureWrapMode.Clamp;
            }

            _graph.SetPixels32(pixels);
            // Without Apply the new pixels stay on the CPU side and would not appear on screen.
            _graph.Apply(false, false);
        }

        /// <summary>
        /// A stat tile: small muted caption above a large coloured value.
        /// </summary>
        private void Kpi(Rect rect, string caption, string value, Color color)
        {
            Frame(rect, InnerPanel, new Color(0.26f, 0.29f, 0.26f, 1f), 1f);
            Label(new Rect(rect.x + 14f, rect.y + 10f, rect.width - 28f, 18f), caption, _tiny, Muted);
            Label(new Rect(rect.x + 14f, rect.y + 28f, rect.width - 28f, 54f), value, _points, color);
        }

        /// <summary>
        /// Draws a 48-unit title bar with a divider at 50, the title on the left and a muted note
        /// right-aligned in the last 146 units.
        /// </summary>
        private void SectionHeader(Rect panel, string title, string right)
        {
            Fill(new Rect(panel.x + 2f, panel.y + 2f, panel.width - 4f, 48f), HeaderBg);
            HLine(panel.x + 2f, panel.y + 50f, panel.width - 4f, Border, 1f);
            Label(new Rect(panel.x + 16f, panel.y + 11f, panel.width - 160f, 28f), title, _section, Border);
            Label(new Rect(panel.x + panel.width - 146f, panel.y + 14f, 130f, 22f), right, _right, Muted);
        }

        private void LegendSwatch(Rect rect, Color color, string text)
        {
            Fill(rect, color);
            Label(new Rect(rect.x + 17f, rect.y - 3f, 105f, 18f), text, _tiny, Muted);
        }

        /// <summary>
        /// Uses Actor when it is non-zero, otherwise the Id's hash. Either way the key depends on
        /// the player, not the list position, so colours stay fixed when the order changes.
        /// </summary>
        private Color PlayerColor(PlayerStats p, int index)
        {
            int key = p.Actor != 0 ? Mathf.Abs(p.Actor) : Mathf.Abs(p.Id.GetHashCode());
            return Palette[key % Palette.Length];
        }

        /// <summary>
        /// Picks between the Russian and English text using the plugin's language flag each time it
        /// is called.
        /// </summary>
        private string L(string ru, string en)
        {
            return _plugin.UseRussian ? ru : en;
        }

        /// <summary>
        /// Scales by the current reveal and rounds. 1234 at reveal 0.875 gives 1079.75, which
        /// rounds to 1080.
        /// </summary>
        private int Animated(int value)
        {
            return Mathf.RoundToInt(value * _reveal);
        }

        private float Animated(float value)
        {
            return value * _reveal;
        }

        /// <summary>
        /// "N0" with invariant culture groups thousands with commas, which are then replaced by
        /// spaces: 1234567 becomes "1 234 567".
        /// </summary>
        private static string Num(int value)
        {
            return value.ToString("N0", CultureInfo.InvariantCulture).Replace(",", " ");
        }

        private static string Num(float value)
        {
            // Rounds to the nearest integer before grouping, so 12.6 becomes "13".
            return Num(Mathf.RoundToInt(value));
        }

        /// <summary>
        /// Rounds to whole seconds and clamps negatives to zero. 125.6 becomes "02:06", and minutes
        /// can exceed two digits, so 6000 s becomes "100:00".
        /// </summary>
        private static string FormatTime(float seconds)
        {
            int s = Mathf.Max(0, Mathf.RoundToInt(seconds));
            int m = s / 60;
            int rest = s % 60;
            return m.ToString("00", CultureInfo.InvariantCulture) + ":" + rest.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null or empty gives an empty string. Longer text keeps max - 1 characters plus an
        /// ellipsis, so "ABCDEFGHIJ" with max 5 becomes "ABCD…".
        /// </summary>
        private static string Truncate(string value, int max)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.Length <= max)
            {
                return value;
            }

            return value.Substring(0, Mathf.Max(1, max - 1)) + "…";
        }

        private void Fill(Rect rect, Color color)
        {
            if (_white == null)
            {
                return;
            }

            // The previous tint is restored so later GUI calls are not coloured by this fill.
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, _white);
            GUI.color = previous;
        }

        /// <summary>
        /// The border is drawn inside the rect, over the fill, so the frame never grows beyond the
        /// given bounds.
        /// </summary>
        private void Frame(Rect rect, Color fill, Color border, float thickness)
        {
            Fill(rect, fill);
            Fill(new Rect(rect.x, rect.y, rect.width, thickness), border);
            Fill(new Rect(rect.x, rect.yMax - thickness, rect.width, thickness), border);
            Fill(new Rect(rect.x, rect.y, thickness, rect.height), border);
            Fill(new Rect(rect.xMax - thickness, rect.y, thickness, rect.height), border);
        }

        private void HLine(float x, float y, float width, Color color, float thickness)
        {
            Fill(new Rect(x, y, width, thickness), color);
        }

        /// <summary>
        /// Colours the text through contentColor, which tints the styles' white text exactly, and
        /// then restores the previous value.
        /// </summary>
        private void Label(Rect rect, string text, GUIStyle style, Color color)
        {
            Color previous = GUI.contentColor;
            GUI.contentColor = color;
            GUI.Label(rect, text, style);
            GUI.contentColor = previous;
        }

        /// <summary>
        /// A 65% black copy drawn 3 units down-right sits underneath the coloured text as a drop
        /// shadow.
        /// </summary>
        private void ShadowLabel(Rect rect, string text, GUIStyle style, Color color)
        {
            Color previous = GUI.contentColor;

            GUI.contentColor = new Color(0f, 0f, 0f, 0.65f);
            GUI.Label(new Rect(rect.x + 3f, rect.y + 3f, rect.width, rect.height), text, style);

            GUI.contentColor = color;
            GUI.Label(rect, text, style);

            GUI.contentColor = previous;
        }

        /// <summary>
        /// Destroys the texture if present and clears the caller's field through ref, so null
        /// checks elsewhere see it as gone.
        /// </summary>
        private void DestroyTexture(ref Texture2D texture)
        {
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
                texture = null;
            }
        }

        /// <summary>
        /// Integer Bresenham line covering every direction, including both endpoints. A thickness
        /// of 2 also sets the right and upper neighbours; 3 adds the diagonal one.
        /// </summary>
        private static void DrawLine(Color32[] pixels, int width, int height, int x0, int y0, int x1, int y1, Color32 color, int thickness)
        {
            int dx = Mathf.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Mathf.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;

            while (true)
            {
                SetPixel(pixels, width, height, x0, y0, color);
                if (thickness > 1)
                {
                    SetPixel(pixels, width, height, x0 + 1, y0, color);
                    SetPixel(pixels, width, height, x0, y0 + 1, color);
                    if (thickness > 2)
                    {
                        SetPixel(pixels, width, height, x0 + 1, y0 + 1, color);
                    }
                }

                // The check comes after plotting, so the final endpoint is drawn too.
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                // The doubled error decides whether the next step moves in x, in y, or both (a
                // diagonal).
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }

                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        /// <summary>
        /// Horizontal run clipped to the buffer. A row outside it draws nothing.
        /// </summary>
        private static void DrawHLine(Color32[] pixels, int width, int height, int y, int x0, int x1, Color color)
        {
            Color32 c = color;
            if (y < 0 || y >= height)
            {
                return;
            }

            for (int x = Mathf.Max(0, x0); x <= Mathf.Min(width - 1, x1); x++)
            {
                pixels[y * width + x] = c;
            }
        }

        /// <summary>
        /// Vertical run clipped to the buffer. A column outside it draws nothing.
        /// </summary>
        private static void DrawVLine(Color32[] pixels, int width, int height, int x, int y0, int y1, Color color)
        {
            Color32 c = color;
            if (x < 0 || x >= width)
            {
                return;
            }

            for (int y = Mathf.Max(0, y0); y <= Mathf.Min(height - 1, y1); y++)
            {
                pixels[y * width + x] = c;
            }
        }

        /// <summary>
        /// Sets every pixel within the radius of the centre, clipped to the buffer. A radius of 3
        /// covers 29 pixels.
        /// </summary>
        private static void FillCircle(Color32[] pixels, int width, int height, int cx, int cy, int radius, Color32 color)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    if (dx * dx + dy * dy <= radius * radius)
                    {
                        SetPixel(pixels, width, height, cx + dx, cy + dy, color);
                    }
                }
            }
        }

        /// <summary>
        /// Bounds-checked write, so lines and circles near the edges can run off the buffer without
        /// an index error.
        /// </summary>
        private static void SetPixel(Color32[] pixels, int width, int height, int x, int y, Color32 color)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return;
            }

            pixels[y * width + x] = color;
        }
    }
}
