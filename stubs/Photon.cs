// Stand-in for Photon PUN. There is no server: what this client raises is kept in
// PhotonNetwork.Raised for the host to read, and the host hands an incoming event to the registered
// callback targets with PhotonNetwork.Deliver, as another client in the room would send it.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public sealed class Player
    {
        public int ActorNumber { get; set; }
        public string NickName { get; set; }
    }

    public enum ReceiverGroup { Others }

    public sealed class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}

namespace ExitGames.Client.Photon
{
    public sealed class EventData
    {
        public byte Code { get; set; }
        public object CustomData { get; set; }
        public int Sender { get; set; }
    }

    public struct SendOptions
    {
        public static SendOptions SendReliable => new SendOptions();
    }
}

namespace Photon.Pun
{
    public sealed class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        private int _viewId;

        public int ViewID
        {
            get => _viewId;
            set { _viewId = value; Views[value] = this; }
        }

        public Player Owner { get; set; }
        public int OwnerActorNr => Owner?.ActorNumber ?? 0;
        public bool IsMine => Owner != null && Owner == PhotonNetwork.LocalPlayer;

        public static PhotonView Find(int viewID) => Views.TryGetValue(viewID, out var view) && view ? view : null;
    }

    public static class PhotonNetwork
    {
        private static readonly List<IOnEventCallback> Targets = new List<IOnEventCallback>();

        /// <summary>Every event this client raised, oldest first.</summary>
        public static readonly List<EventData> Raised = new List<EventData>();

        public static bool IsMasterClient { get; set; }
        public static Player LocalPlayer { get; set; } = new Player { ActorNumber = 1 };

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            Raised.Add(new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber });
            return true;
        }

        public static void AddCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback)
                Targets.Add(callback);
        }

        public static void RemoveCallbackTarget(object target) => Targets.Remove(target as IOnEventCallback);

        /// <summary>The host's side: an event arrives from another client in the room.</summary>
        public static void Deliver(EventData photonEvent)
        {
            foreach (var target in Targets.ToArray())
                target.OnEvent(photonEvent);
        }
    }
}
