/*
 * Tracks per-player performance during one level and turns it into a LevelResult when the level
 * ends. BeginLevel clears all state and starts tracking. Update then polls on fixed intervals to
 * add carry time, measure battery drain and append chart samples. Callers report grabs, toggles,
 * enemy hits and deaths through the Record methods, and those only count while tracking is active.
 * HandleLevelExit or TryFinalizeFromOutro builds the result once. In multiplayer the master client
 * broadcasts that result, while ApplyRemote installs a received result and stops local tracking.
 * TestData builds a fixed result without running a level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace ShiftReport
{
    internal sealed class StatsTracker
    {
        private readonly Plugin _plugin;

        /// <summary>
        /// The list keeps players in the order they were first seen, and the dictionary maps each
        /// id to the same entry. Only GetOrAdd adds to them, and only BeginLevel clears them.
        /// </summary>
        private readonly List<PlayerStats> _players = new List<PlayerStats>(8);
        private readonly Dictionary<string, PlayerStats> _byId = new Dictionary<string, PlayerStats>(StringComparer.Ordinal);
        /// <summary>
        /// These three maps are keyed by the battery's Unity instance id. They hold the battery
        /// itself, its last clamped charge reading, and the player cached by a grab or toggle.
        /// </summary>
        private readonly Dictionary<int, ItemBattery> _batteries = new Dictionary<int, ItemBattery>(64);
        private readonly Dictionary<int, float> _batteryLife = new Dictionary<int, float>(64);
        private readonly Dictionary<int, PlayerAvatar> _batteryUser = new Dictionary<int, PlayerAvatar>(64);
        /// <summary>
        /// Maps an EnemyHealth instance id to the last player who hit it and when.
        /// </summary>
        private readonly Dictionary<int, AttackerInfo> _lastAttacker = new Dictionary<int, AttackerInfo>(32);
        /// <summary>
        /// Holds the ids of enemies already counted, so a repeated death report for the same enemy
        /// adds no second kill.
        /// </summary>
        private readonly HashSet<int> _killed = new HashSet<int>();
        /// <summary>
        /// Reused buffer for destroyed batteries, which are removed after the loop because a
        /// dictionary cannot change while it is being enumerated.
        /// </summary>
        private readonly List<int> _stale = new List<int>(16);

        private bool _active;
        private bool _finalized;
        private float _levelStart;
        private float _lastCarryTick;
        private float _nextCarryTick;
        private float _nextEnergyTick;
        private float _nextSample;
        private float _nextScan;
        /// <summary>
        /// This is the number of samples appended this level. Every player's sample lists are kept
        /// at this length.
        /// </summary>
        private int _sampleCount;
        private int _day;
        /// <summary>
        /// Holds the run's levelsCompleted value when the level began. A higher value at exit means
        /// the level was extracted.
        /// </summary>
        private int _startLevelsCompleted;
        private float _unattributedEnergy;
        private LevelResult _result;

        public StatsTracker(Plugin plugin)
        {
            _plugin = plugin;
        }

        public bool Active => _active;
        public bool HasResult => _result != null;
        public LevelResult Result => _result;
        public int StartLevelsCompleted => _startLevelsCompleted;
        public int CurrentDay => _day;

        public void BeginLevel()
        {
            _players.Clear();
            _byId.Clear();
            _batteries.Clear();
            _batteryLife.Clear();
            _batteryUser.Clear();
            _lastAttacker.Clear();
            _killed.Clear();
            _stale.Clear();

            _active = true;
            _finalized = false;
            _result = null;
            _sampleCount = 0;
            _unattributedEnergy = 0f;

            // Level timing uses scaled game time, unlike Safe's real-time throttle.
            _levelStart = Time.time;
            _lastCarryTick = _levelStart;
            _nextCarryTick = _levelStart + 0.2f;
            _nextEnergyTick = _levelStart + 0.25f;
            // The first periodic sample is due two seconds in, because AppendSample below records
            // the starting sample immediately.
            _nextSample = _levelStart + 2f;
            _nextScan = _levelStart;

            // Example: levelsCompleted of 0 gives day 1 and 4 gives day 5. With no RunManager the
            // day falls back to 1.
            int completed = RunManager.instance != null ? RunManager.instance.levelsCompleted : 0;
            _startLevelsCompleted = completed;
            _day = Mathf.Max(1, completed + 1);

            // Players are gathered first so the opening sample includes everyone already present.
            EnsurePlayers();
            AppendSample();
            ScanBatteries();
            _plugin.Log.LogInfo($"Shift Report: level started, day {_day}");

        }

        public void Update()
        {
            if (!_active)
                return;
            float now = Time.time;

            if (now >= _nextCarryTick)
            {
                // The elapsed time is clamped to half a second, so a 3-second hitch adds only 0.5
                // times the rate. At the normal 0.2-second step with a rate of 10, each tick adds
                // 2.
                float dt = Mathf.Clamp(now - _lastCarryTick, 0f, 0.5f);
                _lastCarryTick = now;
                // Each next tick is scheduled from now, not from the missed target, so late ticks
                // do not pile up.
                _nextCarryTick = now + 0.2f;
                EnsurePlayers();
                for (int i = 0; i < _players.Count; i++)
                {
                    var stats = _players[i];
                    if (IsCarryingValuable(stats))
                        stats.CarrySeconds += dt * _plugin.CarryPointsPerSecond;
                }
            }

            if (_plugin.TrackEnergy && now >= _nextEnergyTick)
            {
                _nextEnergyTick = now + 0.25f;
                SampleEnergy();
            }
            // Rescanning every 5 seconds picks up batteries spawned after the level began.
            // ScanBatteries itself does nothing when energy tracking is off.
            if (now >= _nextScan)
            {
                _nextScan = now + 5f;
                ScanBatteries();
            }

            if (now >= _nextSample)
            {
                _nextSample = now + 2f;
                AppendSample();
            }

        }

        /// <summary>
        /// Finishes the level only if it was extracted or every player died. Victory requires
        /// extraction with at least one survivor. If neither holds, tracking simply continues.
        /// </summary>
        public void HandleLevelExit()
        {
            if (!_active || _finalized)
                return;
            bool extracted = (RunManager.instance != null ? RunManager.instance.levelsCompleted : 0) > _startLevelsCompleted;
            bool allDead = Ref.Get<bool>(Ref.AllPlayersDead, RunManager.instance);
            if (extracted || allDead)
                Finalize(extracted && !allDead);
        }

        /// <summary>
        /// Same decision as HandleLevelExit, but extraction is read from the round director's flag.
        /// It only runs while the game reports being in a level.
        /// </summary>
        public void TryFinalizeFromOutro()
        {
            if (!_active || _finalized)
                return;
            if (!SafeRunIsLevel())
                return;
            bool extracted = Ref.Get<bool>(Ref.AllExtractionComplete, RoundDirector.instance);
            bool allDead = Ref.Get<bool>(Ref.AllPlayersDead, RunManager.instance);
            if (extracted || allDead)
                Finalize(extracted && !allDead);
        }

        /// <summary>
        /// While tracking, a result for a different day is dropped as stale. Once tracking has
        /// stopped, a result for any day is accepted. The received result replaces any local one
        /// and ends tracking, but unlike Finalize it is not sent on.
        /// </summary>
        public void ApplyRemote(LevelResult result)
        {
            if (result == null)
                return;
            if (_active && result.Day != _day)
            {
                _plugin.Log.LogInfo($"Shift Report: ignored stale result for day {result.Day} (current {_day})");
                return;
            }
            result.Remote = true;
            result.Recalculate();
            _result = result;
            _active = false;
            _finalized = true;
            _plugin.OnResultReady(result);
            _plugin.Log.LogInfo($"Shift Report: applied remote result, {result.Players.Count} players");
        }

        private void Finalize(bool victory)
        {
            // This guard makes Finalize run once per level, even if both exit paths fire.
            if (!_active || _finalized)
                return;
            EnsurePlayers();
            // A final sample is taken so each chart ends on the totals being reported.
            AppendSample();
            var result = new LevelResult
            {
                Day = _day,
                Duration = Mathf.Max(1f, Time.time - _levelStart),
                Victory = victory,
                Remote = false,
                Revision = _sampleCount + 1,
                UnattributedEnergy = _unattributedEnergy
            };
            for (int i = 0; i < _players.Count; i++)
            {
                var stats = _players[i];
                // Each player's lists are aligned to the sample count before the result is built.
                stats.PadSamples(_sampleCount);
                result.Players.Add(stats);
            }
            result.Recalculate();
            _result = result;
            _active = false;
            _finalized = true;
            _plugin.Log.LogInfo($"Shift Report: level finished, victory={victory}, day={_day}, " +
                $"players={result.Players.Count}, points={result.TotalPoints}, energy={result.TotalEnergy:0.0}");
            // Only the master client broadcasts in multiplayer, so one copy of the result is sent.
            if (GameManager.Multiplayer() && PhotonNetwork.IsMasterClient)
                _plugin.Network.Send(result);
            _plugin.OnResultReady(result);
        }

        /// <summary>
        /// Appends every player's current points and energy. Since GetOrAdd pads a new player to
        /// _sampleCount first, all lists still have _sampleCount entries once the counter is
        /// incremented.
        /// </summary>
        private void AppendSample()
        {
            EnsurePlayers();
            for (int i = 0; i < _players.Count; i++)
            {
                var stats = _players[i];
                stats.PointSamples.Add(stats.Points);
                stats.EnergySamples.Add(stats.Energy);
            }
            _sampleCount++;
        }

        /// <summary>
        /// Registers every live avatar in the director's list. Destroyed avatars fail the Unity
        /// truth check and are skipped.
        /// </summary>
        private void EnsurePlayers()
        {
            var director = GameDirector.instance;
            if (director == null)
                return;
            var list = director.PlayerList;
            if (list == null)
                return;
            for (int i = 0; i < list.Count; i++)
            {
                var avatar = list[i];
                if (avatar)
                    GetOrAdd(avatar);
            }
        }

        /// <summary>
        /// For a known id, only the name is refreshed, and only when a non-blank name was read.
        /// </summary>
        private PlayerStats GetOrAdd(PlayerAvatar avatar)
        {
            string id = PlayerId(avatar);
            if (_byId.TryGetValue(id, out var existing))
            {
                string name = ReadName(avatar);
                if (!string.IsNullOrWhiteSpace(name) && name != existing.Name)
                    existing.Name = name;
                return existing;
            }
            // In solo runs, fold a new avatar into the existing player of the same name
            // instead of listing it twice.
            string freshName = ReadName(avatar);
            if (!GameManager.Multiplayer() && !string.IsNullOrWhiteSpace(freshName))
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    if (string.Equals(_players[i].Name, freshName, StringComparison.OrdinalIgnoreCase))
                        return _players[i];
                }
            }
            var stats = new PlayerStats
            {
                Actor = avatar.photonView != null ? avatar.photonView.OwnerActorNr : 0,
                Id = id,
                Name = freshName
            };
            // Example: if two players are already tracked and this one has no readable name, it
            // becomes "PLAYER 3".
            if (string.IsNullOrWhiteSpace(stats.Name))
                stats.Name = "PLAYER " + (_players.Count + 1);
            // Padding brings a late joiner's sample lists up to the current sample count.
            stats.PadSamples(_sampleCount);
            _players.Add(stats);
            _byId[id] = stats;
            _plugin.Log.LogInfo($"player tracked: id={id}, name={stats.Name}, actor={stats.Actor}, local={IsLocal(avatar)}, view={(avatar.photonView != null ? avatar.photonView.ViewID : 0)}");
            return stats;
        }

        /// <summary>
        /// Ids are tried in this order: Steam id, owner actor number, view id, then instance id.
        /// The prefix letter keeps the kinds from colliding, so actor 2 becomes "a2" and cannot
        /// match view 2's "v2".
        /// </summary>
        private static string PlayerId(PlayerAvatar avatar)
        {
            string steamId = Ref.Get<string>(Ref.SteamId, avatar);
            if (!string.IsNullOrWhiteSpace(steamId))
                return "s" + steamId;
            if (avatar.photonView != null && avatar.photonView.OwnerActorNr > 0)
                return "a" + avatar.photonView.OwnerActorNr;
            if (avatar.photonView != null && avatar.photonView.ViewID != 0)
                return "v" + avatar.photonView.ViewID;
            return "i" + avatar.GetInstanceID();
        }

        private static string ReadName(PlayerAvatar avatar)
        {
            string name = Ref.Get<string>(Ref.PlayerName, avatar);
            // The nickname is only a fallback when the reflected name is blank, and any exception
            // while reading it leaves the name blank.
            if (string.IsNullOrWhiteSpace(name) && avatar.photonView != null && avatar.photonView.Owner != null)
            {
                try { name = avatar.photonView.Owner.NickName; } catch { }
            }
            return !string.IsNullOrWhiteSpace(name) ? name.Trim() : string.Empty;
        }


        /// <summary>
        /// Valuables and valuable boxes always count as carried. A cart counts only when it holds
        /// items, or always when the cart item field could not be resolved.
        /// </summary>
        private bool IsCarryingValuable(PlayerStats stats)
        {
            var avatar = FindAvatar(stats);
            if (!avatar || avatar.physGrabber == null)
                return false;
            var grabber = avatar.physGrabber;
            if (!grabber.grabbed)
                return false;
            // The grabbed object is read by reflection first, and falls back to the component on
            // the grabbed transform.
            PhysGrabObject obj = Ref.Get<PhysGrabObject>(Ref.GrabbedObject, grabber);
            if (!obj && grabber.grabbedObjectTransform != null)
                obj = grabber.grabbedObjectTransform.GetComponent<PhysGrabObject>();
            if (!obj)
                return false;
            if (obj.GetComponent<ValuableObject>() != null)
                return true;
            if (obj.GetComponent<ItemValuableBox>() != null)
                return true;
            var cart = obj.GetComponent<PhysGrabCart>();
            return cart != null && (Ref.Get<int>(Ref.CartItems, cart) > 0 || Ref.CartItems == null);
        }

        private static bool IsLocal(PlayerAvatar avatar)
        {
            return avatar.photonView != null && avatar.photonView.IsMine;
        }

        /// <summary>
        /// The local avatar with a matching id is preferred. Failing that, a local avatar with the
        /// same name is used, which covers solo avatars folded in by name. Otherwise the first
        /// non-local avatar whose id matched is returned.
        /// </summary>
        private PlayerAvatar FindAvatar(PlayerStats stats)
        {
            var director = GameDirector.instance;
            if (director == null)
                return null;
            var list = director.PlayerList;
            PlayerAvatar byId = null;
            for (int i = 0; i < list.Count; i++)
            {
                var avatar = list[i];
                if (!avatar || PlayerId(avatar) != stats.Id)
                    continue;
                if (IsLocal(avatar))
                    return avatar;
                if (byId == null)
                    byId = avatar;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var avatar = list[i];
                if (avatar && IsLocal(avatar) && string.Equals(ReadName(avatar), stats.Name, StringComparison.OrdinalIgnoreCase))
                    return avatar;
            }
            return byId;
        }

        // ---------------------------------------------------------------------
        // Energy
        // ---------------------------------------------------------------------

        internal void RegisterBattery(ItemBattery battery)
        {
            if (!battery || !_active)
                return;
            int id = battery.GetInstanceID();
            if (_batteries.ContainsKey(id))
                return;
            _batteries[id] = battery;
            _batteryLife[id] = SafeLife(battery);
        }

        private void ScanBatteries()
        {
            if (!_plugin.TrackEnergy)
                return;
            // FindObjectsOfType scans the whole scene, which is why it only runs on the 5-second
            // scan.
            var found = UnityEngine.Object.FindObjectsOfType<ItemBattery>();
            for (int i = 0; i < found.Length; i++)
                RegisterBattery(found[i]);
        }

        private void SampleEnergy()
        {
            if (_batteries.Count == 0)
                return;
            _stale.Clear();
            foreach (var pair in _batteries)
            {
                var battery = pair.Value;
                // Unity's overloaded null check also catches batteries whose objects have been
                // destroyed.
                if (battery == null)
                {
                    _stale.Add(pair.Key);
                    continue;
                }
                float life = SafeLife(battery);
                if (_batteryLife.TryGetValue(pair.Key, out float previous))
                {
                    float drop = previous - life;
                    // Only drops above 0.02 per 0.25-second tick are counted, but the reading
                    // becomes the new baseline either way. Smaller drains and recharges are
                    // therefore never counted. Example: a reading going from 80 to 77.5 charges
                    // 2.5 to the owner.
                    if (drop > 0.02f)
                    {
                        var owner = ResolveEnergyOwner(battery, pair.Key);
                        if (owner != null)
                        {
                            var stats = GetOrAdd(owner);
                            stats.Energy += drop;
                            // A drone is classified first, so a drone that also carries a weapon
                            // component counts as drone energy.
                            if (battery.GetComponent<ItemDrone>() != null)
                                stats.DroneEnergy += drop;
                            else if (IsWeapon(battery))
                                stats.WeaponEnergy += drop;
                            else
                                stats.OtherEnergy += drop;
                        }
                        else
                        {
                            // Drain with no resolvable owner still counts, as unattributed energy.
                            _unattributedEnergy += drop;
                        }
                    }
                }
                _batteryLife[pair.Key] = life;
            }
            for (int i = 0; i < _stale.Count; i++)
            {
                int id = _stale[i];
                _batteries.Remove(id);
                _batteryLife.Remove(id);
                _batteryUser.Remove(id);
            }
        }

        /// <summary>
        /// The owner is resolved in this order: the drone's owner, the user cached by a grab or
        /// toggle, the player currently set on the toggle, and finally the last player to grab the
        /// device.
        /// </summary>
        private PlayerAvatar ResolveEnergyOwner(ItemBattery battery, int id)
        {
            var drone = battery.GetComponent<ItemDrone>();
            if (drone != null)
            {
                var owner = Ref.Get<PlayerAvatar>(Ref.DroneOwner, drone);
                if (owner)
                    return owner;
            }
            if (_batteryUser.TryGetValue(id, out var cached) && cached)
                return cached;
            var toggle = battery.GetComponent<ItemToggle>();
            if (toggle != null)
            {
                int photonId = Ref.Get<int>(Ref.TogglePlayer, toggle);
                if (photonId > 0)
                {
                    var byId = SemiFunc.PlayerAvatarGetFromPhotonID(photonId);
                    if (byId)
                        return byId;
                }
            }
            // Fall back to whoever last grabbed the device.
            var grabObject = battery.GetComponent<PhysGrabObject>();
            if (!grabObject)
                grabObject = battery.GetComponentInParent<PhysGrabObject>();
            if (grabObject != null)
            {
                var holder = Ref.Get<PlayerAvatar>(Ref.LastGrabber, grabObject);
                if (holder)
                    return holder;
            }
            return null;
        }

        private static bool IsWeapon(ItemBattery battery)
        {
            return battery.GetComponent<ItemGun>() != null ||
                   battery.GetComponent<ItemMelee>() != null ||
                   battery.GetComponent<ItemStunBaton>() != null ||
                   battery.GetComponent<ItemStaffTorque>() != null ||
                   battery.GetComponent<ItemStaffVoid>() != null ||
                   battery.GetComponent<ItemStaffZeroGravity>() != null ||
                   battery.GetComponent<ItemShockwave>() != null ||
                   battery.GetComponent<ItemCartCannonMain>() != null ||
                   battery.GetComponent<ItemCartLaser>() != null;
        }

        /// <summary>
        /// NaN or infinite charge is treated as full, and any other value is clamped to 0–100, so a
        /// reading of 130 becomes 100.
        /// </summary>
        private static float SafeLife(ItemBattery battery)
        {
            float life = battery.batteryLife;
            return float.IsNaN(life) || float.IsInfinity(life) ? 100f : Mathf.Clamp(life, 0f, 100f);
        }

        /// <summary>
        /// Resolves the grabber's photon view to its avatar and makes sure that player is tracked.
        /// If the grabbed object has a battery, the avatar is remembered as that battery's user.
        /// </summary>
        internal void RecordGrab(PhysGrabObject grabObject, int photonViewId)
        {
            if (!_active || !grabObject)
                return;
            var view = PhotonView.Find(photonViewId);
            if (view == null)
                return;
            var grabber = view.GetComponent<PhysGrabber>();
            if (grabber == null || !grabber.playerAvatar)
                return;
            GetOrAdd(grabber.playerAvatar);
            var battery = grabObject.GetComponent<ItemBattery>();
            if (battery != null)
                _batteryUser[battery.GetInstanceID()] = grabber.playerAvatar;
        }

        /// <summary>
        /// Records the toggling player as the user of the toggle's battery, looking on the toggle
        /// itself first and then in its parents.
        /// </summary>
        internal void RecordToggle(ItemToggle toggle)
        {
            if (!_active || toggle == null)
                return;
            int photonId = Ref.Get<int>(Ref.TogglePlayer, toggle);
            if (photonId <= 0)
                return;
            var avatar = SemiFunc.PlayerAvatarGetFromPhotonID(photonId);
            if (!avatar)
                return;
            GetOrAdd(avatar);
            var battery = toggle.GetComponent<ItemBattery>();
            if (battery == null)
                battery = toggle.GetComponentInParent<ItemBattery>();
            if (battery != null)
                _batteryUser[battery.GetInstanceID()] = avatar;
        }

        // ---------------------------------------------------------------------
        // Kills
        // ---------------------------------------------------------------------

        internal void RecordEnemyHit(HurtCollider collider, Enemy enemy)
        {
            if (!_active || collider == null || !enemy)
                return;
            if (collider.deathPit)
                return;
            var health = enemy.GetComponent<EnemyHealth>();
            if (!health)
                health = enemy.GetComponentInParent<EnemyHealth>();
            if (!health)
                return;
            PlayerAvatar attacker = Ref.Get<PlayerAvatar>(Ref.HurtPlayer, collider);
            if (!attacker)
                attacker = Ref.Get<PlayerAvatar>(Ref.ObjectHurtPlayer, health);
            if (!attacker)
                return;
            _lastAttacker[health.GetInstanceID()] = new AttackerInfo(attacker, Time.time);
        }

        internal void RecordEnemyDeath(EnemyHealth health)
        {
            if (!_active || !health)
                return;
            int id = health.GetInstanceID();
            // HashSet.Add returns false for an id already present, which stops a second count.
            if (!_killed.Add(id))
                return;
            PlayerAvatar killer = null;
            // Credit goes to the last hitter only if the hit was within 30 seconds. Otherwise the
            // enemy health's own player field is tried.
            if (_lastAttacker.TryGetValue(id, out var info) && Time.time - info.At <= 30f)
                killer = info.Player;
            _lastAttacker.Remove(id);
            if (!killer)
                killer = Ref.Get<PlayerAvatar>(Ref.ObjectHurtPlayer, health);
            if (!killer)
                return;
            var enemy = health.GetComponent<Enemy>();
            if (!enemy)
                enemy = health.GetComponentInParent<Enemy>();
            // Example: with base 20, 2 per health and remaining health 0 (floored to 1), the base
            // is 22. A Heavy enemy multiplies that by 1.5, giving 33. Every kill is worth at least
            // 1 point.
            int basePoints = _plugin.KillBasePoints + Mathf.RoundToInt(Mathf.Max(1, health.health) * _plugin.KillPerHealth);
            float multiplier = enemy != null ? TypeMultiplier(enemy.Type) : 1f;
            int points = Mathf.Max(1, Mathf.RoundToInt(basePoints * multiplier));
            var stats = GetOrAdd(killer);
            stats.Kills++;
            stats.KillPoints += points;
        }

        /// <summary>
        /// Enemy types not listed here use a multiplier of 1.0.
        /// </summary>
        private static float TypeMultiplier(EnemyType type)
        {
            switch (type)
            {
                case EnemyType.VeryLight: return 0.8f;
                case EnemyType.Light: return 1.0f;
                case EnemyType.Medium: return 1.2f;
                case EnemyType.Heavy: return 1.5f;
                case EnemyType.VeryHeavy: return 1.8f;
                default: return 1.0f;
            }
        }

        /// <summary>
        /// Pairs the last attacker with the game time of the hit.
        /// </summary>
        private readonly struct AttackerInfo
        {
            public readonly PlayerAvatar Player;
            public readonly float At;

            public AttackerInfo(PlayerAvatar player, float at)
            {
                Player = player;
                At = at;
            }
        }

        private static bool SafeRunIsLevel()
        {
            // If the check throws, the method answers false, so TryFinalizeFromOutro waits instead
            // of finishing.
            try { return SemiFunc.RunIsLevel(); }
            catch { return false; }
        }
    }

    // Deterministic sample result data.
    internal static class TestData
    {
        /// <summary>
        /// Builds a fixed four-player result with one idle player, recalculated like a real one.
        /// </summary>
        public static LevelResult Build()
        {
            var result = new LevelResult
            {
                Day = 1,
                Duration = 612f,
                Victory = true,
                Revision = 1,
                UnattributedEnergy = 2.4f
            };
            Add(result, "RIVET", 190f, 190, 4, 18.4f, 14.8f, 3.6f, 0f);
            Add(result, "SPROCKET", 420f, 200, 3, 74.2f, 52.5f, 21.7f, 0f);
            Add(result, "TRIGGER", 60f, 20, 1, 9.1f, 9.1f, 0f, 0f);
            Add(result, "SEMIBOT", 0f, 0, 0, 0f, 0f, 0f, 0f);
            result.Recalculate();
            return result;
        }

        /// <summary>
        /// Each player gets 31 samples along an easing curve. For example, sample 15 (t = 0.5)
        /// eases to about 0.692, so an energy total of 18.4 gives 12.7.
        /// </summary>
        private static void Add(LevelResult result, string name, float carrySeconds, int killPoints, int kills,
            float energy, float weapon, float drone, float other)
        {
            var stats = new PlayerStats
            {
                Actor = result.Players.Count + 1,
                Id = "demo-" + name,
                Name = name,
                CarrySeconds = carrySeconds,
                KillPoints = killPoints,
                Kills = kills,
                Energy = energy,
                WeaponEnergy = weapon,
                DroneEnergy = drone,
                OtherEnergy = other
            };
            int total = stats.Points;
            for (int s = 0; s < 31; s++)
            {
                float t = s / 30f;
                float eased = 1f - Mathf.Pow(1f - t, 1.7f);
                // A soft wobble gives the chart a believable run instead of a ruled line.
                float wobble = Mathf.Sin(t * Mathf.PI * 3.2f) * 0.035f * (1f - t);
                // The last sample is forced to the exact totals. Clamp01 keeps the wobble from
                // pushing early points below zero or past the total.
                int points = s == 30 ? total : Mathf.RoundToInt(total * Mathf.Clamp01(eased + wobble));
                stats.PointSamples.Add(Mathf.Max(0, points));
                stats.EnergySamples.Add(s == 30 ? energy : Mathf.Round(energy * eased * 10f) / 10f);
            }
            result.Players.Add(stats);
        }
    }
}
