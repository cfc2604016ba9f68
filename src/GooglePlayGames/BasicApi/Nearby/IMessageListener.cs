#if UNITY_ANDROID

namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Listener for messages received from remote endpoints.
    /// </summary>
    public interface IMessageListener
    {
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
#endif
