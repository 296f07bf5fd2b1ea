/*
 * Registers itself for Photon events as soon as it is built and stays registered until Dispose,
 * which the plug-in calls on teardown. Both events go reliably to the other clients only: the
 * result as SnapshotCodec bytes, the ready flag as a bare true. An incoming ready marks the
 * sender's actor number in the ready check; an incoming result is decoded and handed to the
 * tracker, or logged and dropped when decoding fails; other codes are ignored.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace ShiftReport
{
    /// <summary>
    /// Shares the master client's result and each player's ready flag with the others in the room.
    /// </summary>
    internal sealed class ReportNetwork : IOnEventCallback
    {
        private const byte ResultEvent = 171;
        private const byte ReadyEvent = 172;

        private readonly Plugin _plugin;

        public ReportNetwork(Plugin plugin)
        {
            _plugin = plugin;
            PhotonNetwork.AddCallbackTarget(this);
        }

        public void Send(LevelResult result) => Raise(ResultEvent, SnapshotCodec.Encode(result));

        public void SendReady() => Raise(ReadyEvent, true);

        public void Dispose() => PhotonNetwork.RemoveCallbackTarget(this);

        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code == ReadyEvent)
            {
                _plugin.Ready.MarkReady(photonEvent.Sender);
            }
            else if (photonEvent.Code == ResultEvent)
            {
                if (SnapshotCodec.TryDecode(photonEvent.CustomData as byte[], out var result))
                    _plugin.Tracker.ApplyRemote(result);
                else
                    _plugin.Log.LogWarning("Shift Report: dropped a result that did not decode");
            }
        }

        private static void Raise(byte code, object content)
        {
            var options = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            PhotonNetwork.RaiseEvent(code, content, options, SendOptions.SendReliable);
        }
    }
}
