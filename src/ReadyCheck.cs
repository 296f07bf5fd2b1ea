using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace ShiftReport
{
    /// <summary>
    /// The ready-up under the results screen. Holding Space for ReadyHoldSeconds of unscaled time
    /// makes the local player ready; other players' ready flags arrive through the network part.
    /// </summary>
    internal sealed class ReadyCheck
    {
        private const float CloseDelay = 1f;

        private readonly Plugin _plugin;
        private readonly HashSet<int> _ready = new HashSet<int>();
        private float _holdStart = -1f;
        private float _allReadyAt = -1f;

        public ReadyCheck(Plugin plugin)
        {
            _plugin = plugin;
        }

        public bool LocalReady => _ready.Contains(PhotonNetwork.LocalPlayer.ActorNumber);
        public bool AllReady => ReadyCount >= Expected;
        public int ReadyCount => _ready.Count;
        public float HoldProgress { get; private set; }

        /// <summary>
        /// The players present: 1 in solo, else every live avatar in the game's player list.
        /// </summary>
        public int Expected
        {
            get
            {
                var director = GameDirector.instance;
                if (!GameManager.Multiplayer() || director == null)
                    return 1;
                int count = 0;
                for (int i = 0; i < director.PlayerList.Count; i++)
                {
                    if (director.PlayerList[i])
                        count++;
                }
                return Mathf.Max(1, count);
            }
        }

        public void Reset()
        {
            _ready.Clear();
            _holdStart = -1f;
            _allReadyAt = -1f;
            HoldProgress = 0f;
        }

        public void MarkReady(int actor)
        {
            _ready.Add(actor);
        }

        /// <summary>
        /// Runs each frame while the report is shown. Letting go of Space before the bar is full
        /// empties it. True once everyone has been ready for CloseDelay seconds.
        /// </summary>
        public bool Update()
        {
            float now = Time.unscaledTime;
            if (!LocalReady)
            {
                if (!Input.GetKey(KeyCode.Space))
                    _holdStart = -1f;
                else if (_holdStart < 0f)
                    _holdStart = now;
                HoldProgress = _holdStart < 0f ? 0f : Mathf.Clamp01((now - _holdStart) / _plugin.ReadyHoldSeconds);
                if (HoldProgress >= 1f)
                {
                    MarkReady(PhotonNetwork.LocalPlayer.ActorNumber);
                    if (GameManager.Multiplayer())
                        _plugin.Network.SendReady();
                }
            }
            if (!AllReady)
                return false;
            if (_allReadyAt < 0f)
                _allReadyAt = now;
            return now - _allReadyAt >= CloseDelay;
        }
    }
}
